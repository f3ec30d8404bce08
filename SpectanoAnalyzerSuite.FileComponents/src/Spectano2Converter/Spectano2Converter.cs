/*
 * Holds the steps that upgrade a Spectano file container to version 2.0 and to version 3.0.
 * Version2Converter turns off the custom value deserializers for the PDC and FDS result
 * dictionaries. It then converts sweep settings, chart settings, measurements and air references
 * through the version-1 helpers, stamps 2.0 and restores the serializers. Version3Converter
 * converts chart settings, then test cell settings, then air references, and stamps 3.0. The test
 * cell step must come before the air reference step, because it records in a static field whether
 * the "other" test cell was selected. Only in that case are air reference measurements with data
 * moved into the regular measurements.
 */
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SolbeLor.Tools.Common.Collections;
    using SolbeLor.Tools.CommonGUI.Styling;
    using SolbeLor.Tools.FileManagement.Interfaces;

    using SpectanoAnalyzerSuite.Common.DataManagement;
    using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
    using SpectanoAnalyzerSuite.Common.Enumerations;
    using SpectanoAnalyzerSuite.Common.Extensions;
    using SpectanoAnalyzerSuite.Common.Helper;
    using SpectanoAnalyzerSuite.Common.Settings;
    using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
    using SpectanoAnalyzerSuite.ResourceLibrary;

    using Version2 = Spectano2Converter.Helper.Version2;
    using Version1 = Spectano2Converter.Helper.Version1;
    #endregion

    #region Public classes
    public class Version2Converter : VersionConverterBase
    {
        #region Public methods
        /// <summary>
        /// The serializers are reset before any version-1 content is loaded, and restored only
        /// after every step has run.
        /// </summary>
        public override bool Convert(IFileContainer file)
        {
            InitializeSerializer();
            ConvertSweepSettings(file);
            ConvertChartSettings(file);
            ConvertMeasurements(file);
            ConvertAirReferenceMeasurements(file);
            UpdateFileVersionInformation(file);
            RestoreSerializer();
            return true;
        }

        /// <summary>
        /// SpectanoSptFileConverter compares this value with the file's version to decide whether
        /// to run this step.
        /// </summary>
        public override Version TargetFileVersion { get; } = new Version(2, 0);
        #endregion

        #region Private methods
        private static void ConvertSweepSettings(IFileContainer file)
        {
            file.GetOrCreateFile<Version1.SweepSettings>().Convert(file);
        }

        private static void ConvertChartSettings(IFileContainer file)
        {
            file.GetOrCreateFile<Version1.ChartSettings>().Convert(file);
            var oldChartSettingsName = "ReferenceChartSettings.xml";
            var oldReferenceSettingsName = "ReferenceSettings.xml";
            // The version-1 reference chart, stored as ReferenceSettings.xml, is converted under
            // the name ReferenceChartSettings.xml, and its old entry is then removed.
            file.GetOrCreateFile<Version1.ChartSettings>(oldReferenceSettingsName).Convert(file, oldChartSettingsName);
            file.Remove(oldReferenceSettingsName);
        }

        private static void ConvertMeasurements(IFileContainer file)
        {
            file.GetOrCreateFile<Version1.Measurements>().Convert(file);
        }

        private static void ConvertAirReferenceMeasurements(IFileContainer file)
        {
            file.GetOrCreateFile<Version1.AirReferenceMeasurements>().Convert(file);
        }

        private static void InitializeSerializer()
        {
            // DeserializeValue is static per closed generic type, so clearing it affects every
            // dictionary of these two types until RestoreSerializer runs.
            ObservableDictionary<double, PdcMeasurementResult>.DeserializeValue = null;
            ObservableDictionary<double, FdsMeasurementResult>.DeserializeValue = null;
        }

        private static void RestoreSerializer()
        {
            // Hands the serializer setup back to GlobalDataManager.InitializeSerializers once
            // conversion is done.
            GlobalDataManager.InitializeSerializers();
        }
        #endregion
    }

    public class Version3Converter : VersionConverterBase
    {
        #region Static fields
        /// <summary>
        /// Written by ConvertTestCellSettings and read by ConvertAirReferenceMeasurements. Because
        /// it is static, it keeps its value between Convert calls; while it is still null, the "==
        /// true" check treats it as false.
        /// </summary>
        private static bool? isOthersTestCell;

        #endregion

        #region Public properties
        /// <summary>
        /// A new Version is built on each access; comparisons with it are made by value.
        /// </summary>
        public override Version TargetFileVersion => new Version(3, 0);
        #endregion

        #region Public methods
        public override bool Convert(IFileContainer file)
        {
            ConvertChartSettings(file);
            ConvertTestCellSettings(file);
            ConvertAirReferenceMeasurements(file);
            UpdateFileVersionInformation(file);
            return true;
        }
        #endregion

        #region Private methods
        private static void ConvertChartSettings(IFileContainer file)
        {
            file.GetOrCreateFile<Version2.ChartSettings>().Convert(file);
            var oldReferenceSettingsName = "ReferenceChartSettings.xml";
            // The reference chart settings are converted under their own name, so they stay a
            // separate entry from the main chart settings.
            file.GetOrCreateFile<Version2.ChartSettings>(oldReferenceSettingsName).Convert(file, oldReferenceSettingsName);
        }
        private static void ConvertAirReferenceMeasurements(IFileContainer file)
        {
            var oldAirReferenceMeasurements = file.GetOrCreateFile<Version2.AirReferenceMeasurements>();
            // The old object is still used after Convert, because its C0 values and material kinds
            // are read from it below.
            oldAirReferenceMeasurements.Convert(file);
            if (isOthersTestCell == true)
            {
                var airReferenceMeasurementsContainer = file.OpenContainer(MeasurementsManager.AirReferenceMeasurementsContainerName);
                // Only entries whose name contains "Measurement" are loaded as measurements; the
                // same filter is applied to the measurements container.
                var airReferenceMeasurements = airReferenceMeasurementsContainer.GetFiles().Where(f => f.Contains("Measurement")).Select(f => airReferenceMeasurementsContainer.GetFile<Measurement>(f)).ToList();
                var measurementsContainer = file.OpenContainer(MeasurementsManager.MeasurementsContainerName);
                var measurements = measurementsContainer.GetFiles().Where(f => f.Contains("Measurement")).Select(f => measurementsContainer.GetFile<Measurement>(f)).ToList();
                // Each clone takes the next position after the current highest. For example, a
                // highest position of 4 gives clones positions 5 and 6.
                var nextPosition = measurements.Max(f => f.Position);
                // The order of this list pairs index 0 with C0OtherReference1 and index 1 with
                // C0OtherReference2.
                var c0References = new List<double?> { oldAirReferenceMeasurements.C0OtherReference1 , oldAirReferenceMeasurements.C0OtherReference2 };
                var c0ReferencesIndex = 0;
                // The air references are moved in position order, each taking its own C0
                // reference value.
                airReferenceMeasurements.OrderBy(a => a.Position).Take(c0References.Count).ToList().ForEach(a =>
                {
                    if (NeedsCloning(a))
                    {
                        var newMeasurement = a.Clone();
                        var nextAirReferenceMeasurementLineStyle = measurements.CalculateNextStyle();
                        newMeasurement.Position = ++nextPosition;
                        newMeasurement.Trace.Style = nextAirReferenceMeasurementLineStyle;
                        // The material kind comes from the "Others" plugin entry when there is
                        // one; otherwise it is left null.
                        newMeasurement.Settings.MaterialKind = oldAirReferenceMeasurements.MaterialKinds.ContainsKey(CommonDefinitions.OthersPluginId) ? oldAirReferenceMeasurements.MaterialKinds[CommonDefinitions.OthersPluginId] : null;
                        newMeasurement.Settings.VacuumCapacitance = new OtherVacuumCapacitance { VacuumCapacity = c0References[c0ReferencesIndex], RelatedTestCellSettingsId = CommonDefinitions.OtherTestSettingsId };
                        measurementsContainer.AddOrUpdate(newMeasurement);
                        // The clone is added to the local list too, so the next CalculateNextStyle
                        // call takes it into account.
                        measurements.Add(newMeasurement);
                    }
                    // The index moves on even for skipped measurements. So if the first air
                    // reference has no data, the second one still gets C0OtherReference2.
                    c0ReferencesIndex++;
                });

                // Every file in the air reference container is removed, including measurements
                // that were not cloned and files not matched by the filter above.
                airReferenceMeasurementsContainer.GetFiles().ToList().ForEach(f => airReferenceMeasurementsContainer.Remove(f));
            }
        }

        /// <summary>
        /// Cloning is needed only for a non-null measurement that has at least one depolarization,
        /// polarization or FDS raw value.
        /// </summary>
        private static bool NeedsCloning(Measurement airReferenceMeasurement)
        {
            return airReferenceMeasurement != null &&
                   (airReferenceMeasurement.Trace.RawValues.DepolarizationValues.Any()
                    || airReferenceMeasurement.Trace.RawValues.PolarizationValues.Any()
                    || airReferenceMeasurement.Trace.RawValues.FdsValues.Any());
        }

        private static void ConvertTestCellSettings(IFileContainer file)
        {
            var oldTestCellSettings = file.GetOrCreateFile<Version2.TestCellSettings>();
            // The selection is read before Convert, which replaces the version-2 test cell
            // settings.
            isOthersTestCell = oldTestCellSettings.SelectedTestCellSettingsId == CommonDefinitions.OtherTestSettingsId;
            oldTestCellSettings.Convert(file);
        }
        #endregion
    }
    #endregion
}
