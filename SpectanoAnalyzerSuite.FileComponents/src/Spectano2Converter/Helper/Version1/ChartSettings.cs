/*
 * Converts version-1 chart settings into version-2 ChartSettings, moving the two global axis
 * scales of version 1 into per-view axis settings. Convert removes the old entry, named by Name or
 * by the string passed as parameter, and fetches or creates the version-2 file. It copies name,
 * view and impedance mode, hands over AxesSettings, then runs ConvertResultScaling on each entry.
 * That method picks the scales for an entry from its ResultView: Nyquist views become fully
 * linear, time-based views get a linear X axis, and other views take XAxisScale and YAxisScale.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version1
{
    public class ChartSettings : RenameableFileContentBase, IConvertFile
    {
        #region Propertie(s)
        public override string Name { get; set; } = "ChartSettings.xml";

        public ResultScale XAxisScale { get; set; } = ResultScale.Logarithmic;

        public ResultScale YAxisScale { get; set; } = ResultScale.Logarithmic;

        public virtual ResultView DataResultView { get; set; } = ResultView.BodeRx;

        public ImpedanceCalculationType ImpedanceCalculation { get; set; } = ImpedanceCalculationType.SerialCircuit;

        /// <summary>
        ///     Die Achseneinstellungen, je <see cref="ResultView" />
        /// </summary>
        public ObservableDictionary<ResultView, AxisSettings> AxesSettings { get; set; } = new ObservableDictionary<ResultView, AxisSettings>();
        #endregion

        #region Method(s)
        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            // The parameter, when given, must be a string naming the stored file; any other type
            // fails the cast.
            var oldName = parameter == null ? Name : (string)parameter;
            file.Remove(oldName);
            var chartSettings = parameter == null
                ? file.GetOrCreateFile<Version2.ChartSettings>()
                : file.GetOrCreateFile<Version2.ChartSettings>((string)parameter);
            // Name is copied from this object, so the version-2 file carries this object's Name
            // even when it was fetched under the parameter's name.
            chartSettings.Name = Name;
            chartSettings.DataResultView = DataResultView;
            chartSettings.ImpedanceCalculation = ImpedanceCalculation;
            chartSettings.AxesSettings = AxesSettings;
            // ToList takes a snapshot of the pairs; the loop changes only the AxisSettings objects
            // they point to, never the dictionary itself.
            chartSettings.AxesSettings.ToList().ForEach(ConvertResultScaling);

            return chartSettings;
        }

        private void ConvertResultScaling(KeyValuePair<ResultView, AxisSettings> settingsKeyValuePair)
        {
            // Example: with XAxisScale Logarithmic, a Nyquist entry still gets Linear on all three
            // axes, because this branch ignores the version-1 scales.
            if (settingsKeyValuePair.Key.IsOfTypeNyquist())
            {
                settingsKeyValuePair.Value.XAxisResultScale = ResultScale.Linear;
                settingsKeyValuePair.Value.YAxisRightResultScale = ResultScale.Linear;
                settingsKeyValuePair.Value.YAxisResultScale = ResultScale.Linear;
                return;
            }
            if (settingsKeyValuePair.Key.IsTimeBasedType())
            {
                settingsKeyValuePair.Value.XAxisResultScale = ResultScale.Linear;
                settingsKeyValuePair.Value.YAxisResultScale = YAxisScale;
                settingsKeyValuePair.Value.YAxisRightResultScale = YAxisScale;
                return;
            }
            // ResultView has no Temperature view any more; the old name is matched by text.
            if (settingsKeyValuePair.Key.ToString() == "Temperature")
            {
                settingsKeyValuePair.Value.XAxisResultScale = XAxisScale;
                settingsKeyValuePair.Value.YAxisResultScale = YAxisScale;
                settingsKeyValuePair.Value.YAxisRightResultScale = ResultScale.Linear;
            }
            else
            {
                settingsKeyValuePair.Value.XAxisResultScale = XAxisScale;
                settingsKeyValuePair.Value.YAxisResultScale = YAxisScale;
                settingsKeyValuePair.Value.YAxisRightResultScale = YAxisScale;
            }
        }
        #endregion
    }
}
