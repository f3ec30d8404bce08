/*
 * Migrates the version-2 test cell selection file into the current
 * Common.Settings.TestCellSettings format. Convert replaces the old file with the new one and
 * translates the selected settings Id and each plugin-to-settings entry through a cached table.
 * That table pairs each old settings type with a new-format instance. Convert then converts the
 * selected old settings file itself and finally points the measurement and air reference
 * measurement files at the new selected Id. The table is built once per container under a lock and
 * reused by every lookup in the same conversion.
 */
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2
{
    public class TestCellSettings : FileContentBase, IConvertFile
    {
        public static string FileName { get; } = "TestCellSettings.xml";

        public override string Name => FileName;

        /// <summary>
        /// Defaults to a new-format Id, which conversion passes through unchanged unless some old
        /// settings type reports the same Id.
        /// </summary>
        public Guid SelectedTestCellSettingsId { get; set; } = CommonDefinitions.DiskWithGuardAndCoatingSettingsId;

        /// <summary>
        /// Maps a plugin Id to the settings Id chosen for it, and starts with one disk electrode
        /// entry.
        /// </summary>
        public ObservableDictionary<Guid, Guid> SelectedTestCellSettings { get; set; } = new ObservableDictionary<Guid, Guid>()
        {
            { CommonDefinitions.DiskElectrodesPluginId, CommonDefinitions.DiskWithGuardAndCoatingSettingsId }
        };

        /// <summary>
        /// Guards testCellMapping so that concurrent callers build a container's table only once
        /// and never see it half-filled.
        /// </summary>
        private readonly object mappingLock = new object();
        private readonly Dictionary<IFileContainer, Dictionary<TestCellSettingsBase, TestCellSettingsBase>> testCellMapping
            = new Dictionary<IFileContainer, Dictionary<TestCellSettingsBase, TestCellSettingsBase>>();

        /// <summary>
        /// Removes the old file from the given container first, taking the name from parameter,
        /// which must be null or a string. Only then does it get or create the new settings file
        /// there.
        /// </summary>
        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            var fileName = parameter == null ? this.Name : (string)parameter;
            file.Remove(fileName);

            var converted = file.GetOrCreateFile<Common.Settings.TestCellSettings>();
            converted.SelectedTestCellSettingsId = ConvertTestCellSettingsGuid(file, SelectedTestCellSettingsId);

            // Clears any entries the new file already holds, so the result contains exactly the
            // translated pairs from this file.
            converted.SelectedTestCellSettings.Clear();
            SelectedTestCellSettings.ToList().ForEach(kv =>
            {
                converted.SelectedTestCellSettings.Add(ConvertTestCellGuid(kv.Key), ConvertTestCellSettingsGuid(file, kv.Value));
            });

            // Finds the old settings object whose Id equals the originally selected one. If
            // nothing matches, FirstOrDefault yields a default pair with a null Key, the pattern
            // check fails and nothing is converted. Only the selected cell's settings are
            // converted here.
            var selectedTestCell = GetTestCellSettingsMapping(file).FirstOrDefault(kv => kv.Key.Id.Equals(this.SelectedTestCellSettingsId));
            if (selectedTestCell.Key is IConvertFile convertFile)
            {
                convertFile.Convert(file);
            }

            // Both containers get the converted selected Id rather than the old one, so
            // measurement references point at the new settings.
            ApplyTestCellSettingsInMeasurements(file.OpenContainer(MeasurementsManager.MeasurementsContainerName), converted.SelectedTestCellSettingsId);
            ApplyTestCellSettingsInMeasurements(file.OpenContainer(MeasurementsManager.AirReferenceMeasurementsContainerName), converted.SelectedTestCellSettingsId);

            return converted;
        }

        /// <summary>
        /// Only forwards to the base. CallerMemberName supplies the calling member's name when none
        /// is passed.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Visits each file whose name contains Measurement and loads it. Where a sample thickness
        /// or vacuum capacitance setting exists, it redirects that setting to the new Id. It writes
        /// back only files it changed; a file that loads as null or lacks both settings is left as
        /// it is.
        /// </summary>
        private static void ApplyTestCellSettingsInMeasurements(IFileContainer measurementContainer, Guid newTestCellSettingsId)
        {
            var measurementFiles = measurementContainer.GetFiles().Where(f => f.Contains(nameof(Measurement)));
            foreach (var measurementFile in measurementFiles)
            {
                var measurement = measurementContainer.GetFile<Measurement>(measurementFile);
                var isModified = false;
                if (measurement?.Settings?.SampleThickness != null)
                {
                    isModified = true;
                    measurement.Settings.SampleThickness.RelatedTestCellSettingsId = newTestCellSettingsId;
                }

                if (measurement?.Settings?.VacuumCapacitance != null)
                {
                    isModified = true;
                    measurement.Settings.VacuumCapacitance.RelatedTestCellSettingsId = newTestCellSettingsId;
                }

                if (isModified)
                {
                    measurementContainer.AddOrUpdate(measurement);
                }
            }
        }

        /// <summary>
        /// Identity mapping: plugin Ids keep their value in the new format.
        /// </summary>
        private static Guid ConvertTestCellGuid(Guid guidToBeConverted)
        {
            return guidToBeConverted;
        }

        /// <summary>
        /// Returns the cached table for this container, or builds one. Each key is an old settings
        /// file obtained through GetOrCreateFile from the settings container, and each value is a
        /// fresh new-format object that only supplies the target Id. The table has thirteen pairs:
        /// three guarded coated, three unguarded coated and three unguarded plain disk variants,
        /// one guarded disk, two cylindrical and the other cell.
        /// </summary>
        private Dictionary<TestCellSettingsBase, TestCellSettingsBase> GetTestCellSettingsMapping(IFileContainer file)
        {
            lock (mappingLock)
            {
                if (testCellMapping.ContainsKey(file))
                {
                    return testCellMapping[file];
                }

                var fileContainer = TestCellSettingsBase.OpenContainer(file);
                var result = new Dictionary<TestCellSettingsBase, TestCellSettingsBase>()
                {
                    {
                        fileContainer.GetOrCreateFile<DiskCoatedWithGuardSettingsTypeOne>(),
                        new DiskWithGuardAndCoatingSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskCoatedWithGuardSettingsTypeTwo>(),
                        new DiskWithGuardAndCoatingSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskCoatedWithGuardSettingsTypeThree>(),
                        new DiskWithGuardAndCoatingSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskCoatedWithoutGuardSettingsTypeOne>(),
                        new DiskWithCoatingSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskCoatedWithoutGuardSettingsTypeTwo>(),
                        new DiskWithCoatingSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskCoatedWithoutGuardSettingsTypeThree>(),
                        new DiskWithCoatingSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskWithoutGuardSettingsTypeOne>(),
                        new TestCells.DiskElectrodes.Cells.DiskSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskWithoutGuardSettingsTypeTwo>(),
                        new TestCells.DiskElectrodes.Cells.DiskSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<DiskWithoutGuardSettingsTypeThree>(),
                        new TestCells.DiskElectrodes.Cells.DiskSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<Cells.DiskWithGuardSettings>(),
                        new TestCells.DiskElectrodes.Cells.DiskWithGuardSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<CylindricalElectrodes.Cells.CylindricalWithGuardSettings>(),
                        new CylindricalElectrodes.Cells.CylindricalWithGuardSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<CylindricalElectrodes.Cells.CylindricalWithoutGuardSettings>(),
                        new CylindricalElectrodes.Cells.CylindricalWithoutGuardSettings()
                    },
                    {
                        fileContainer.GetOrCreateFile<TestCells.Others.Cells.OtherTestCellSettings>(),
                        new TestCells.Others.Cells.OtherTestCellSettings()
                    },
                };
                // Cached for the lifetime of this object, so later calls for the same container
                // reuse these instances.
                testCellMapping.Add(file, result);
                return result;
            }
        }

        /// <summary>
        /// Returns the target Id for an old settings Id. If no key matches, it returns the input
        /// unchanged, because the default pair's Value is null. For example, the Id of the guarded
        /// TypeOne settings maps to the Id of a DiskWithGuardAndCoatingSettings.
        /// </summary>
        private Guid ConvertTestCellSettingsGuid(IFileContainer file, Guid guidToBeConverted)
        {
            return GetTestCellSettingsMapping(file).FirstOrDefault(c => c.Key.Id.Equals(guidToBeConverted)).Value?.Id ?? guidToBeConverted;
        }
    }
}
