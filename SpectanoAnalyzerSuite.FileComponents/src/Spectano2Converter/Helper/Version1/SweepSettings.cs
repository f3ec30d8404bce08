using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using System;
using System.Linq;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version1
{
    /// <summary>
    /// Represents sweep settings.
    /// </summary>
    public class SweepSettings : FileContentBase, IConvertFile
    {
        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>
        /// The filename.
        /// </value>
        public static string FileName { get; } = "SweepSettings.xml";

        /// <summary>
        /// Gets the name of the file to be used.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public override string Name => FileName;

        /// <summary>
        /// Gets or sets the threshold for the FDS-to-PDC conversion.
        /// </summary>
        /// <value>
        /// The threshold for the FDS-to-PDC conversion.
        /// </value>
        public FdsToPdcConversionPeriod ConvertFdsFromPdcDataUntil { get; set; }

        /// <summary>
        /// Gets or sets the PDC mode start point.
        /// </summary>
        /// <value>
        /// The PDC mode start point.
        /// </value>
        public double? PdcModeStartPoint { get; set; } = 0.1;

        /// <summary>
        /// Gets or sets a value indicating whether customizable parameter of measured PDC data is fixed after the measured start time T0+.
        /// </summary>
        /// <value>
        /// <c>True</c> if customizable parameter of measured PDC data is not recalculated; otherwise, <c>false</c>.
        /// </value>
        public bool DoNotRecalculateStablePdcData { get; set; } = true;

        /// <summary>
        /// Gets or sets the measurement mode.
        /// </summary>
        /// <value>
        /// The measurement mode.
        /// </value>
        public MeasurementMode MeasurementMode { get; set; } = MeasurementMode.Combined;

        /// <summary>
        /// Gets or sets the coordinates of FDS/PDC sampling points.
        /// </summary>
        /// <value>
        /// The coordinates of FDS/PDC sampling points.
        /// </value>
        public ObservableDictionary<MeasurementMode, SamplingPointsSettingsBase> SamplingPointSettings { get; set; }

        /// <summary>
        /// Converts the specified <paramref name="file" /> to <see cref="SweepSettings" />.
        /// </summary>
        /// <param name="file">The file to be converted.</param>
        /// <param name="parameter">The optional parameter.</param>
        /// <returns>Returns a <see cref="SweepSettings" /> instance.</returns>
        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            // The old file is removed first, then the current settings file is fetched or created
            // in the same container, so the result always lands in the current format.
            file.Remove(FileName);
            var converted = file.GetOrCreateFile<Common.Settings.SweepSettings>();
            // A converted file never uses a customized frequency list; the auto sampling point
            // settings below are used instead.
            converted.UseCustomizedFrequencyList = false;
            converted.PdcModeStartPoint = PdcModeStartPoint;
            converted.DoNotRecalculateStablePdcData = DoNotRecalculateStablePdcData;
            converted.ConvertFdsFromPdcDataUntil = ConvertFdsFromPdcDataUntil;

            converted.TestMode = ToTestMode(MeasurementMode);

            // Existing auto settings are cleared so that only the converted entries remain, and
            // adding the same mode twice cannot collide.
            converted.AutoSamplingPointSettings.Clear();
            // Each key is mapped to its TestMode; the settings objects are added as they are, not
            // cloned.
            SamplingPointSettings.ToList().ForEach(kv => converted.AutoSamplingPointSettings.Add(ToTestMode(kv.Key), kv.Value));

            return converted;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            InitializeSamplingPointsSettings();
        }

        /// <summary>
        /// Converts from measurementMode to testMode.
        /// </summary>
        /// <param name="measurementMode">The measurement mode to be converted.</param>
        /// <returns>Returns the converted test mode.</returns>
        /// <exception cref="NotSupportedException">Thrown if an unknown <see cref="MeasurementMode"/> is passed.</exception>
        private static TestMode ToTestMode(MeasurementMode measurementMode)
        {
            // Only Fds, Pdc and Combined are mapped. Any other value, for example an undefined
            // cast number, throws NotSupportedException.
            switch (measurementMode)
            {
                case MeasurementMode.FdsOnly:
                    return TestMode.FdsOnly;
                case MeasurementMode.PdcOnly:
                    return TestMode.PdcOnly;
                case MeasurementMode.Combined:
                    return TestMode.Combined;
            }

            throw new NotSupportedException($"{measurementMode}");
        }

        /// <summary>
        /// Initializes the sampling points settings.
        /// </summary>
        private void InitializeSamplingPointsSettings()
        {
            // Handles a null dictionary. Defaults are filled only when it is empty, so loaded
            // entries are kept as they are.
            SamplingPointSettings ??= new ObservableDictionary<MeasurementMode, SamplingPointsSettingsBase>();

            if (!SamplingPointSettings.Any())
            {
                SamplingPointSettings.Add(MeasurementMode.Combined, new CombinedSamplingPointsSettings());
                SamplingPointSettings.Add(MeasurementMode.FdsOnly, new FdsSamplingPointsSettings());
                SamplingPointSettings.Add(MeasurementMode.PdcOnly, new PdcSamplingPointsSettings());

                SamplingPointSettings.ToList().ForEach(s => InitializeSamplingPointSettings(s.Value, true));
            }

        }

        /// <summary>
        /// Initializes the sampling point settings.
        /// </summary>
        /// <param name="settings">The settings to be initialized.</param>
        /// <param name="initializeDefaults">if set to <c>true</c> the default values are loaded.</param>
        private void InitializeSamplingPointSettings(SamplingPointsSettingsBase settings, bool initializeDefaults)
        {
            if (initializeDefaults)
            {
                settings.InitializeDefaults(false);
            }

            // Sampling points are recalculated from the current PdcModeStartPoint, which is 0.1
            // unless it has been set otherwise.
            settings.AutoCalculateSamplingPointsList(PdcModeStartPoint);
        }
    }
}
