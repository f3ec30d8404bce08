/*
 * Holds the chart settings that are saved to a renameable file: which result view the chart shows,
 * how impedance is calculated, and one axis range per result view.
 * InitializeAvailableDataResultViewEntries builds the list of views offered for a chart view and
 * the current sweep settings. It then moves DataResultView onto a view in that list and removes
 * stored axis settings for views that are not in it. CurrentAxisSettings and GetAxisSettings add a
 * default entry for a view the first time it is asked for. GetDefaultX and IsXAxisZoomed compare a
 * shown X range with the stored or default range. Each setter raises a change notification only
 * when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.FileManagement.FileContent;
using SpectanoAnalyzerSuite.Common.DataManagement.Chart;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Properties;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    // Inside the namespace, so that Settings names the settings class and not the Settings namespace.
    using Settings = SpectanoAnalyzerSuite.Common.Properties.Settings;

    public class ChartSettings : RenameableFileContentBase
    {
        private string _name = "ChartSettings.xml";
        public override string Name
        {
            get { return _name; }
            set
            {
                // The ordinal comparison means a change of letter case alone still counts as a
                // rename and raises the notification.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                OnPropertyChanged("Name");
            }
        }
        #region Default

        public static double GetDefaultXMinimum(ResultView resultView)
        {
            return DefaultAxisValues.XMin(resultView);
        }

        public static double GetDefaultXMaximum(ResultView resultView)
        {
            return DefaultAxisValues.XMax(resultView);
        }

        /// <summary>
        /// Only sweep-based and time-based views have default sweep ends; any other view throws.
        /// Because GetDefaultX calls this for every non-Nyquist view, a view that is neither
        /// Nyquist nor sweep- or time-based throws there as well.
        /// </summary>
        public static Tuple<double?, double?> GetDefaultSweepSettings(ResultView resultView)
        {
            if (resultView.IsSweepBasedType()
                || resultView.IsTimeBasedType())
            {
                var xMin = GetDefaultXMinimum(resultView);
                var xMax = GetDefaultXMaximum(resultView);

                return new Tuple<double?, double?>(xMin, xMax);
            }

            throw new ArgumentException("resultView");
        }

        #endregion
        #region Axes

        private ResultView _dataResultView = ResultView.BodeEe;
        public virtual ResultView DataResultView
        {
            get
            {
                return _dataResultView;
            }  
            set
            {
                if (_dataResultView == value)
                    return;

                _dataResultView = value;
                // CurrentAxisSettings is derived from DataResultView, so bindings to it are told
                // to re-read it as well.
                OnPropertyChanged("CurrentAxisSettings");
                OnPropertyChanged("DataResultView");
            }
        }

        private ObservableCollection<ResultView> _availableDataResultViewEntries = new ObservableCollection<ResultView>();
        [XmlIgnore]
        public ObservableCollection<ResultView> AvailableDataResultViewEntries
        {
            get { return _availableDataResultViewEntries; }
            // The setter is private: InitializeAvailableDataResultViewEntries always assigns a new
            // collection, so the reference check passes and listeners see the list being replaced.
            private set
            {
                if (Equals(_availableDataResultViewEntries, value))
                    return;

                _availableDataResultViewEntries = value;
                OnPropertyChanged("AvailableDataResultViewEntries");
            }
        }
        #endregion
        #region ImpedanceCalculation

        private ImpedanceCalculationType _impedanceCalculation = ImpedanceCalculationType.ParallelCircuit;
        public ImpedanceCalculationType ImpedanceCalculation
        {
            get { return _impedanceCalculation; }
            set
            {
                if (_impedanceCalculation == value)
                    return;
                _impedanceCalculation = value;
                OnPropertyChanged("ImpedanceCalculation");
            }
        }
        #endregion
        #region AutoOptimize

        /// <summary>
        /// This flag and AutoOptimizeSingleParameter exclude each other, and neither is written to
        /// the XML file.
        /// </summary>
        private bool autoOptimize;

        [XmlIgnore]
        public bool AutoOptimize
        {
            get { return autoOptimize; }
            set
            {
                if (autoOptimize != value)
                {
                    // Clearing the single parameter sets it to null, and that setter only touches
                    // AutoOptimize for non-null values, so the two setters do not call each other
                    // in a loop.
                    if (value)
                        AutoOptimizeSingleParameter = null;

                    autoOptimize = value;
                    OnPropertyChanged("AutoOptimize");
                }
            }
        }

        private Measurement autoOptimizeSingleParameter;
        [XmlIgnore]
        public Measurement AutoOptimizeSingleParameter
        {
            get { return autoOptimizeSingleParameter; }
            set
            {
                if (autoOptimizeSingleParameter != value)
                {
                    // Setting AutoOptimize to false does not touch the parameter, so this does not
                    // recurse back into this setter.
                    if (value != null)
                        AutoOptimize = false;

                    autoOptimizeSingleParameter = value;
                    OnPropertyChanged("AutoOptimizeSingleParameter");
                }
            }
        }
        #endregion
        #region AxisSettings

        [XmlIgnore]
        public AxisSettings CurrentAxisSettings
        {
            get
            {                
                // Reading this property can change the dictionary: a view that has no entry yet
                // gets its default settings stored under DataResultView, and the dictionary raises
                // its own change events.
                if (!AxesSettings.ContainsKey(DataResultView))
                {
                    AxesSettings[DataResultView] = AxisSettings.GetDefault(DataResultView);
                }

                AxisSettings currentAxisSettings = AxesSettings[DataResultView];

                return currentAxisSettings;                
            }
        }

        private ObservableDictionary<ResultView, AxisSettings> _axesSettings = new ObservableDictionary<ResultView, AxisSettings>();
        public ObservableDictionary<ResultView, AxisSettings> AxesSettings
        {
            get
            {
                return _axesSettings;
            }
            set
            {
                if (Equals(_axesSettings, value))
                    return;

                _axesSettings = value;
                OnPropertyChanged("CurrentAxisSettings");
                OnPropertyChanged("AxesSettings");
            }
        }

        /// <summary>
        /// Works like CurrentAxisSettings for any view, so the same lazy default insert applies.
        /// </summary>
        public AxisSettings GetAxisSettings(ResultView resultView)
        {
            if (!AxesSettings.ContainsKey(resultView))
            {
                AxesSettings[resultView] = AxisSettings.GetDefault(resultView);
            }

            return AxesSettings[resultView];
        }

        public void ResetAxisSettings(AxisSettings axisSettings)
        {
            // The defaults come from the current DataResultView and not from the view the passed
            // settings belong to, so the range is reset only for the view shown now.
            AxisSettings defaultSettings = AxisSettings.GetDefault(DataResultView);

            axisSettings.SetRange(defaultSettings);
        }
        #endregion
        #region Methods

        public void InitializeAvailableDataResultViewEntries(SweepSettings sweepSettings,
            ChartView chartView)
        {
            var list = new ObservableCollection<ResultView>();

            // Any other chart view leaves the list empty, so every stored axis setting is pruned
            // below.
            if (chartView == ChartView.AirReference)
            {
                CreateAirReferenceList(sweepSettings, list);
            }
            else if (chartView == ChartView.Measurement)
            {
                CreateMeasurementList(sweepSettings, list);
            }

            ResultView counterPart;
            // If the view is power factor or tan delta and the list offers the other of the two,
            // the view switches to it. For example, with BodeTangDelta selected and the loss angle
            // configured as PowerFactor, the list holds BodePowerFactor and the view becomes that.
            // If the list has neither, as for an empty list, the view is left as it is.
            if (IsAmbiguous(DataResultView, out counterPart))
            {
                if (list.Contains(counterPart))
                    DataResultView = counterPart;
            }
            else
            {
                // A view that is not offered falls back to the chart view's default. Both built
                // lists contain BodeCc and BodeEe, so the default is always in them.
                if (!list.Contains(DataResultView))
                    DataResultView = GetDefaultValue(chartView);
            }

            // The available list must be in place before pruning, because the check below tests
            // keys against it.
            AvailableDataResultViewEntries = list;

            var toRemove = new List<ResultView>();

            // Keys are collected first and removed afterwards, so the dictionary is not changed
            // while it is being walked.
            AxesSettings.ToList().ForEach(s =>
            {
                if (!AvailableDataResultViewEntries.Contains(s.Key))
                    toRemove.Add(s.Key);
            });

            toRemove.ForEach(r =>
            {
                AxesSettings.Remove(r);
            });
        }

        /// <summary>
        /// The stored range comes first. For non-Nyquist views, missing ends are filled from the
        /// sweep defaults. The check and the defaults both use the resultView
        /// argument. Null axisSettings gives null for
        /// both ends before any fallback.
        /// </summary>
        public Tuple<double?, double?> GetDefaultX(AxisSettings axisSettings, ResultView resultView)
        {
            // The null-conditional operator stops before XAxisResultScale is read, so a null
            // axisSettings does not throw here.
            var xMin = axisSettings?.CalculateXMin(axisSettings.XAxisResultScale);
            var xMax = axisSettings?.CalculateXMax(axisSettings.XAxisResultScale);

            if (!resultView.IsOfTypeNyquist())
            {
                Tuple<double?, double?> sweepSettings = GetDefaultSweepSettings(resultView);
                if (xMin == null) xMin = sweepSettings.Item1;
                if (xMax == null) xMax = sweepSettings.Item2;
            }

            return new Tuple<double?, double?>(xMin, xMax);
        }

        public bool? IsXAxisZoomed(AxisSettings axisSettings, double axisMinimum, double axisMaximum, ResultView resultView)
        {
            Tuple<double?, double?> defaultX = GetDefaultX(axisSettings, resultView);

            // Unknown ends, for example a Nyquist view with no stored range, give null, meaning
            // the zoom state cannot be decided.
            if (defaultX.Item1 == null || defaultX.Item2 == null)
                return null;
            // Only a range narrower than the default counts as zoomed. With a default of 1 to
            // 1000, a shown range of 10 to 1000 gives true, while 0.1 to 1000 gives false.
            if (axisMinimum > defaultX.Item1.Value || axisMaximum < defaultX.Item2.Value)
                return true;

            return false;
        }

        private static ResultView GetDefaultValue(ChartView chartView)
        {
            switch (chartView)
            {
                case ChartView.Measurement: return ResultView.BodeEe;
                case ChartView.AirReference: return ResultView.BodeCc;
            }

            // Chart views other than the two handled in the switch also fall back to BodeEe.
            return ResultView.BodeEe;
        }

        private static bool IsAmbiguous(ResultView value, out ResultView counterPart)
        {
            // The out value must always be assigned. For views that are not ambiguous it is set to
            // BodePowerFactor, but the caller ignores it because the method returns false.
            counterPart = value == ResultView.BodePowerFactor
                ? ResultView.BodeTangDelta
                : ResultView.BodePowerFactor;

            if (value == ResultView.BodePowerFactor
                || value == ResultView.BodeTangDelta)
                return true;

            return false;
        }

        private static void ApplyTanDeltaEntry(ObservableCollection<ResultView> list)
        {
            // Exactly one of the two loss-angle views is offered, chosen by the user configuration
            // setting, and it is always the first entry in the list.
            list.Add(
                Settings.Default.ConfigLossAngleResult == LossAngleResult.PowerFactor
                    ? ResultView.BodePowerFactor
                    : ResultView.BodeTangDelta);
        }

        private static void ApplyPolarizationEntry(SweepSettings sweepSettings,
            ObservableCollection<ResultView> list)
        {
            // A null sweepSettings makes both comparisons false, so no polarization entry is
            // added.
            if (sweepSettings?.TestMode == TestMode.Combined
                || sweepSettings?.TestMode == TestMode.PdcOnly)
                list.Add(ResultView.PdcIpol);
        }

        private static void CreateAirReferenceList(SweepSettings sweepSettings,
            ObservableCollection<ResultView> list)
        {
            // Clearing first means the list holds only what this method adds, even if a list that
            // already has entries is passed in.
            list.Clear();

            ApplyTanDeltaEntry(list);

            list.Add(ResultView.BodeCc);
            list.Add(ResultView.BodeEe);

            ApplyPolarizationEntry(sweepSettings, list);
        }

        private static void CreateMeasurementList(SweepSettings sweepSettings,
            ObservableCollection<ResultView> list)
        {
            // The entries follow the same pattern as the air-reference list, but with more Bode
            // views and with the Nyquist views added after the optional polarization entry.
            list.Clear();

            ApplyTanDeltaEntry(list);

            // Bode
            list.Add(ResultView.BodeRx);
            list.Add(ResultView.BodeCc);
            list.Add(ResultView.BodeEe);
            list.Add(ResultView.BodeZPhase);
            list.Add(ResultView.BodeYPhase);

            ApplyPolarizationEntry(sweepSettings, list);
            
            // Nyquist
            list.Add(ResultView.NyquistComplexZ);
            list.Add(ResultView.NyquistComplexC);
            list.Add(ResultView.NyquistComplexE);
        }

        #endregion
    }
}
