/*
 * Converts version-2 chart settings into the current chart settings. Convert reads the sweep
 * settings first, then removes the old entry and creates the converted one under the same or the
 * given name. It copies the view, impedance calculation and axis settings. Each axis then has its
 * parametric range rewritten: Nyquist views take their bounds from the sweep frequencies, and all
 * other views have them cleared.
 */
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;

    using SolbeLor.Tools.Common.Collections;

    using SolbeLor.Tools.FileManagement.FileContent;
    using SolbeLor.Tools.FileManagement.Interfaces;
    using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
    using SpectanoAnalyzerSuite.Common.Enumerations;
    using SpectanoAnalyzerSuite.Common.Extensions;
    using SpectanoAnalyzerSuite.Common.Helper;
    using SpectanoAnalyzerSuite.Common.Settings;
    using SpectanoAnalyzerSuite.FileComponents.Interfaces;

    #endregion

    public class ChartSettings : RenameableFileContentBase, IConvertFile
    {
        #region Public properties
        public override string Name { get; set; } = "ChartSettings.xml";
        public ResultView DataResultView { get; set; } = ResultView.BodeCc;
        public ImpedanceCalculationType ImpedanceCalculation { get; set; } = ImpedanceCalculationType.None;
        public ObservableDictionary<ResultView, AxisSettings> AxesSettings { get; set; } = new ObservableDictionary<ResultView, AxisSettings>();
        #endregion

        #region Public methods
        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            // The sweep settings are fetched before any removal, because the axis conversion below
            // needs them.
            var sweepSettings = file.GetOrCreateFile<Common.Settings.SweepSettings>();
            var filename = parameter == null ? Name : (string)parameter;
            file.Remove(filename);
            var converted = parameter == null ? file.GetOrCreateFile<Common.Settings.ChartSettings>() : file.GetOrCreateFile<Common.Settings.ChartSettings>((string)parameter);
            // The name copied is this instance's Name, even when a parameter chose a different
            // entry name.
            converted.Name = Name;
            converted.DataResultView = DataResultView;
            converted.ImpedanceCalculation = ImpedanceCalculation;
            // The dictionary is assigned by reference, so the axis updates below also change the
            // AxisSettings objects this instance holds.
            converted.AxesSettings = AxesSettings;
            converted.AxesSettings.ToList().ForEach(a => ConvertAxisSettings(a, sweepSettings));
            return converted;
        }
        #endregion

        #region Private methods
        private static void ConvertAxisSettings(KeyValuePair<ResultView, AxisSettings> settingsKeyValuePair, Common.Settings.SweepSettings sweepSettings)
        {
            // For Nyquist views, Max takes the sweep start frequency and Min takes the stop
            // frequency.
            if (settingsKeyValuePair.Key.IsOfTypeNyquist())
            {
                settingsKeyValuePair.Value.ParametricParameterMax = sweepSettings.StartFrequency;
                settingsKeyValuePair.Value.ParametricParameterMin = sweepSettings.StopFrequency;
            }
            else
            {
                settingsKeyValuePair.Value.ParametricParameterMax = null;
                settingsKeyValuePair.Value.ParametricParameterMin = null;
            }
        }
        #endregion
    }
}
