/*
 * Holds the visible minimum and maximum for a chart's X axis, its left and right Y axes and a
 * parametric curve parameter, with a separate linear and logarithmic pair for each axis and the
 * chosen scale of each axis. Every range end is written through SetMinimum or SetMaximum, which
 * keep a pair ordered by swapping, widening or ignoring values; the public setters do this while
 * holding ChangeLock. GetDefault builds a preset per ResultView and then sets which scale
 * selectors are enabled, and the Calculate methods read the linear or logarithmic pair for a
 * scale. Every change is announced first through the priority event and then PropertyChanged,
 * unless IsUpdating is set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.EventManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    public class AxisSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// A null field means that end of the range is unset; setters and SetRange can set an end
        /// back to null.
        /// </summary>
        private double? yMin;
        private double? yMax;
        private double? yMinRight;
        private double? yMaxRight;

        /// <summary>
        /// These ends are used when an axis is on a logarithmic scale. Their setters pass
        /// logKeepCondition, so the in-order branch does not store a non-positive value.
        /// </summary>
        private double? yMinLog;
        private double? yMaxLog;

        private double? yMinRightLog;
        private double? yMaxRightLog;

        private double? xMin;
        private double? xMax;

        private double? xMinLog;
        private double? xMaxLog;

        /// <summary>
        /// Nyquist views use this range in place of the X range; see CurveParameterMinMax.
        /// </summary>
        private double? parametricParameterMin;
        private double? parametricParameterMax;

        /// <summary>
        /// Builds a preset for the view and then applies InitializeAccessProperties. No preset sets
        /// the logarithmic X ends or the parametric range, so HasXValues starts false for every
        /// view. Within each initializer the min of a pair is assigned while its max is still null,
        /// so SetMinimum stores it as given. For example, Ymin = -60 with yMax null gives -60, and
        /// then Ymax = 60 lies above it and is stored.
        /// </summary>
        public static AxisSettings GetDefault(ResultView resultView)
        {
            AxisSettings settings;
            switch (resultView)
            {
                case ResultView.NyquistComplexZ:
                case ResultView.NyquistComplexC:
                case ResultView.NyquistComplexE:
                    settings = new AxisSettings
                    {
                        Xmin = 0.1,
                        Xmax = 5,
                        Ymin = 0.1,
                        Ymax = 5,
                        YminRight = 0.1,
                        YmaxRight = 5,

                        YminLog = 0.1,
                        YmaxLog = 5,
                        YminRightLog = 0.1,
                        YmaxRightLog = 5,

                        XAxisResultScale = ResultScale.Linear,

                        YAxisResultScale = ResultScale.Linear,
                        YAxisRightResultScale = ResultScale.Linear
                    };
                    break;
                // The linear Y range spans negative values, while the logarithmic ends stay
                // positive.
                case ResultView.PdcIpol:
                    settings = new AxisSettings
                    {
                        Ymin = -60,
                        Ymax = 60,
                        YminRight = -60,
                        YmaxRight = 60,

                        YminLog = 0.1,
                        YmaxLog = 100,
                        YminRightLog = 0.1,
                        YmaxRightLog = 100,

                        XAxisResultScale = ResultScale.Linear,

                        YAxisResultScale = ResultScale.Logarithmic,
                        YAxisRightResultScale = ResultScale.Logarithmic
                    };
                    break;
                case ResultView.BodeZPhase:
                case ResultView.BodeYPhase:
                    settings = new AxisSettings
                    {
                        Ymin = 0.1,
                        Ymax = 5,
                        YminRight = 0.1,
                        YmaxRight = 5,

                        YminLog = 0.1,
                        YmaxLog = 5,
                        YminRightLog = 0.1,
                        YmaxRightLog = 5,

                        XAxisResultScale = ResultScale.Logarithmic,

                        YAxisResultScale = ResultScale.Logarithmic,
                        YAxisRightResultScale = ResultScale.Linear
                    };
                    break;
                default:
                    settings = new AxisSettings
                    {
                        Ymin = 0.1,
                        Ymax = 5,
                        YminRight = 0.1,
                        YmaxRight = 5,

                        YminLog = 0.1,
                        YmaxLog = 5,
                        YminRightLog = 0.1,
                        YmaxRightLog = 5,

                        XAxisResultScale = ResultScale.Logarithmic,

                        YAxisResultScale = ResultScale.Logarithmic,
                        YAxisRightResultScale = ResultScale.Logarithmic
                    };
                    break;
            }

            // This must run after the initializer so the enable flags match the view; both flags
            // otherwise keep their default of true.
            settings.InitializeAccessProperties(resultView);

            return settings;
        }

        /// <summary>
        /// The logarithmic setters use this condition: a value at or below zero is one to ignore,
        /// so the in-order branch of SetMinimum or SetMaximum keeps the previous end. For example,
        /// YminLog = -1 while YmaxLog is 5 leaves YminLog unchanged. The swap branch does not
        /// consult this condition.
        /// </summary>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        private readonly Func<double?, bool> logKeepCondition = a => a <= 0;
        /// <summary>
        /// Two values closer than this count as equal in SetMinimum and SetMaximum, which then
        /// widen the range instead of collapsing it to one point.
        /// </summary>
        private readonly double equalityResolution = CommonDefinitions.LogZeroClamp / 10;
        
        /// <summary>
        /// The priority event is created here because every setter raises it through
        /// OnPropertyChanged, including setters run by an object initializer such as those in
        /// GetDefault.
        /// </summary>
        public AxisSettings()
        {
            PropertyChangedWithPriority = new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority), null);
        }
        
        /// <summary>
        /// While this is true, OnPropertyChanged raises nothing, but values still change. It is not
        /// written to XML.
        /// </summary>
        [XmlIgnore]
        public bool IsUpdating { get; set; } = false;

        /// <summary>
        /// The range setters lock this object while calling SetMinimum or SetMaximum, since either
        /// call may write both ends of a pair. SetXRange and SetYRange do not take the lock.
        /// </summary>
        public object ChangeLock { get; } = new object();

        /// <summary>
        /// Decides which X pair CalculateXMin, CalculateXMax and CurveParameterMinMax return; any
        /// value other than Linear selects the logarithmic pair. The default is logarithmic.
        /// </summary>
        private ResultScale xAxisResultScale = ResultScale.Logarithmic;
        public ResultScale XAxisResultScale
        {
            get => xAxisResultScale;
            set
            {
                if (xAxisResultScale == value) return;
                xAxisResultScale = value;
                OnPropertyChanged();
            }
        }

        private ResultScale yAxisResultScale = ResultScale.Logarithmic;
        public ResultScale YAxisResultScale
        {
            get => yAxisResultScale;
            set
            {
                if (yAxisResultScale == value) return;
                yAxisResultScale = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is the scale for the Y axis at any index other than 0; see GetYScale.
        /// </summary>
        private ResultScale yAxisRightResultScale = ResultScale.Logarithmic;
        public ResultScale YAxisRightResultScale
        {
            get => yAxisRightResultScale;
            set
            {
                if (yAxisRightResultScale == value) return;
                yAxisRightResultScale = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only InitializeAccessProperties changes this flag; it tells whether the X scale may be
        /// switched for the current view. It is not written to XML.
        /// </summary>
        private bool xAxisResultScaleEnabled = true;
        [XmlIgnore]
        public bool XAxisResultScaleEnabled
        {
            get => xAxisResultScaleEnabled;
            private set
            {
                if (xAxisResultScaleEnabled == value) return;
                xAxisResultScaleEnabled = value;
                OnPropertyChanged();
            }
        }

        private bool yAxisResultScaleEnabled = true;
        [XmlIgnore]
        public bool YAxisResultScaleEnabled
        {
            get => yAxisResultScaleEnabled;
            private set
            {
                if (yAxisResultScaleEnabled == value) return;
                yAxisResultScaleEnabled = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Every range setter follows this pattern. It returns early when the value is unchanged,
        /// then adjusts the pair under ChangeLock through SetMinimum. That helper raises the change
        /// for each name it touched, and the setter raises its own name once more after leaving the
        /// lock.
        /// </summary>
        public double? ParametricParameterMin
        {
            get =>  parametricParameterMin;
            set
            {
                if (Nullable.Equals(parametricParameterMin, value)) return;

                lock (ChangeLock)
                {
                    SetMinimum(value, ref parametricParameterMin, ref parametricParameterMax, nameof(ParametricParameterMin), nameof(ParametricParameterMax));
                }
                OnPropertyChanged();
            }
        }

        public double? ParametricParameterMax
        {
            get => parametricParameterMax;
            set
            {
                if (Nullable.Equals(parametricParameterMax, value)) return;
                lock (ChangeLock)
                {
                    SetMaximum(value, ref parametricParameterMin, ref parametricParameterMax, nameof(ParametricParameterMin), nameof(ParametricParameterMax));
                }
                OnPropertyChanged();
            }
        }

        public double? Ymin
        {
            get => yMin;
            set
            {
                if (Nullable.Equals(yMin, value)) return;
                lock (ChangeLock)
                {
                    SetMinimum(value, ref yMin, ref yMax, nameof(Ymin), nameof(Ymax));
                }
                OnPropertyChanged();
                
            }
        }

        public double? Ymax
        {
            get => yMax;
            set
            {
                if (Nullable.Equals(yMax, value)) return;
                lock (ChangeLock)
                {
                    SetMaximum(value, ref yMin, ref yMax, nameof(Ymin), nameof(Ymax));
                }
                OnPropertyChanged();
                
            }
        }

        public double? YminRight
        {
            get => yMinRight;
            set
            {
                if (Nullable.Equals(yMinRight, value)) return;
                lock (ChangeLock)
                {
                    SetMinimum(value, ref yMinRight, ref yMaxRight, nameof(YminRight), nameof(YmaxRight));
                }
                OnPropertyChanged();

            }
        }

        public double? YmaxRight
        {
            get => yMaxRight;
            set
            {
                if (Nullable.Equals(yMaxRight, value)) return;
                lock (ChangeLock)
                {
                    SetMaximum(value, ref yMinRight, ref yMaxRight, nameof(YminRight), nameof(YmaxRight));
                }
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Passes logKeepCondition, so a non-positive value below YmaxLog is dropped and the old
        /// minimum is kept.
        /// </summary>
        public double? YminLog
        {
            get => yMinLog;
            set
            {
                if (Nullable.Equals(yMinLog, value)) return;
                lock (ChangeLock)
                {
                    SetMinimum(value, ref yMinLog, ref yMaxLog, nameof(YminLog), nameof(YmaxLog), logKeepCondition);
                }
                OnPropertyChanged();
                
            }
        }

        public double? YmaxLog
        {
            get => yMaxLog;
            set
            {
                if (Nullable.Equals(yMaxLog, value)) return;
                lock (ChangeLock)
                {
                    SetMaximum(value, ref yMinLog, ref yMaxLog, nameof(YminLog), nameof(YmaxLog), logKeepCondition);
                }
                OnPropertyChanged();
                
            }
        }

        public double? YminRightLog
        {
            get => yMinRightLog;
            set
            {
                if (Nullable.Equals(yMinRightLog, value)) return;
                lock (ChangeLock)
                {
                    SetMinimum(value, ref yMinRightLog, ref yMaxRightLog, nameof(YminRightLog), nameof(YmaxRightLog), logKeepCondition);
                }
                OnPropertyChanged();

            }
        }

        public double? YmaxRightLog
        {
            get => yMaxRightLog;
            set
            {
                if (Nullable.Equals(yMaxRightLog, value)) return;
                lock (ChangeLock)
                {
                    SetMaximum(value, ref yMinRightLog, ref yMaxRightLog, nameof(YminRightLog), nameof(YmaxRightLog), logKeepCondition);
                }
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// The X setters also raise HasXValues, since that property depends on all four X ends.
        /// </summary>
        public double? Xmin
        {
            get => xMin;
            set
            {
                if (Nullable.Equals(xMin, value)) return;

                lock (ChangeLock)
                {
                    SetMinimum(value, ref xMin, ref xMax, nameof(Xmin), nameof(Xmax));
                }
                OnPropertyChanged(nameof(HasXValues));
                OnPropertyChanged();
                
            }
        }

        public double? Xmax
        {
            get => xMax;
            set
            {
                if (Nullable.Equals(xMax, value)) return;
                lock (ChangeLock)
                {
                    SetMaximum(value, ref xMin, ref xMax, nameof(Xmin), nameof(Xmax));
                }
                OnPropertyChanged(nameof(HasXValues));
                OnPropertyChanged();
                
            }
        }

        public double? XminLog
        {
            get => xMinLog;
            set
            {
                if (Nullable.Equals(xMinLog, value)) return;

                lock (ChangeLock)
                {
                    SetMinimum(value, ref xMinLog, ref xMaxLog, nameof(XminLog), nameof(XmaxLog), logKeepCondition);
                }
                OnPropertyChanged(nameof(HasXValues));
                OnPropertyChanged();
                
            }
        }

        public double? XmaxLog
        {
            get => xMaxLog;
            set
            {
                if (Nullable.Equals(xMaxLog, value)) return;
                lock (ChangeLock)
                {
                    SetMaximum(value, ref xMinLog, ref xMaxLog, nameof(XminLog), nameof(XmaxLog), logKeepCondition);
                }
                OnPropertyChanged(nameof(HasXValues));
                OnPropertyChanged();
                
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }
        
        /// <summary>
        /// Raises changes for any name, not only the caller's: HasXValues, or the partner end of a
        /// pair after a swap. The priority event's Raise is evaluated first, and its result is
        /// handed to the Raise extension of PropertyChanged.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            //Is updating is for performence issues.
            //while update is occuring we need to block the event 
            //which should happen in the update routine later.
            if(!IsUpdating)
                PropertyChanged.Raise(this, PropertyChangedWithPriority.Raise(this, propertyName));
        }
        
        /// <summary>
        /// Index 0 is the left axis; any other index, including a negative one, selects the right
        /// axis.
        /// </summary>
        public ResultScale GetYScale(int axisIndex)
        {
            return axisIndex == 0 ? YAxisResultScale : YAxisRightResultScale;
        }

        /// <summary>
        /// Nyquist views disable both the X and Y scale selectors, and PdcIpol disables only the X
        /// selector; every other view enables both. The right Y axis has no flag of its own.
        /// </summary>
        public void InitializeAccessProperties(ResultView resultView)
        {
            switch (resultView)
            {
                case ResultView.PdcIpol:
                    YAxisResultScaleEnabled = true;
                    XAxisResultScaleEnabled = false;
                    break;
                case ResultView.NyquistComplexZ:
                case ResultView.NyquistComplexC:
                case ResultView.NyquistComplexE:
                    XAxisResultScaleEnabled = false;
                    YAxisResultScaleEnabled = false;
                    break;
                default:
                    YAxisResultScaleEnabled = true;
                    XAxisResultScaleEnabled = true;
                    break;
            }
        }
        
        /// <summary>
        /// Picks the pair by the given scale, not the stored one; any scale other than Linear reads
        /// the logarithmic pair. For example, axisIndex 1 with Logarithmic returns YminRightLog.
        /// </summary>
        public double? CalculateYMin(int axisIndex, ResultScale scale)
        {
            if (axisIndex == 0)
                return scale == ResultScale.Linear ? Ymin : YminLog;
            else
                return scale == ResultScale.Linear ? YminRight : YminRightLog;
        }

        public double? CalculateYMax(int axisIndex, ResultScale scale)
        {
            if (axisIndex == 0)
                return scale == ResultScale.Linear ? Ymax : YmaxLog;
            else
                return scale == ResultScale.Linear ? YmaxRight : YmaxRightLog;
        }

        /// <summary>
        /// Makes the same choice of axis as GetYScale and reads the pair for that axis's stored
        /// scale.
        /// </summary>
        public double? CalculateYMin(int axisIndex)
        {
            if (axisIndex == 0)
                return YAxisResultScale == ResultScale.Linear ? Ymin : YminLog;
            else
                return YAxisRightResultScale == ResultScale.Linear ? YminRight : YminRightLog;
        }

        public double? CalculateYMax(int axisIndex)
        {
            if (axisIndex == 0)
                return YAxisResultScale == ResultScale.Linear ? Ymax : YmaxLog;
            else
                return YAxisRightResultScale == ResultScale.Linear ? YmaxRight : YmaxRightLog;
        }
        
        /// <summary>
        /// Reads the X pair for the given scale; the overloads without a scale use XAxisResultScale
        /// instead.
        /// </summary>
        public double? CalculateXMax(ResultScale scale)
        {
            return scale == ResultScale.Linear ? Xmax : XmaxLog;
        }

        public double? CalculateXMin(ResultScale scale)
        {
            return scale == ResultScale.Linear ? Xmin : XminLog;
        }

        public double? CalculateXMax()
        {
            return XAxisResultScale == ResultScale.Linear ? Xmax : XmaxLog;
        }

        public double? CalculateXMin()
        {
            return XAxisResultScale == ResultScale.Linear ? Xmin : XminLog;
        }

        /// <summary>
        /// True only when both linear and both logarithmic X ends are set. After GetDefault for a
        /// Nyquist view, Xmin and Xmax are 0.1 and 5 but the log ends are null, so this is false.
        /// </summary>
        public bool HasXValues => Xmin.HasValue && Xmax.HasValue && XminLog.HasValue && XmaxLog.HasValue;

        /// <summary>
        /// Nyquist views use the parametric range. Other views get the X pair of the current X
        /// scale, the same values CalculateXMin and CalculateXMax return.
        /// </summary>
        public (double? min, double? max) CurveParameterMinMax(ResultView resultView)
        {
            if (resultView.IsOfTypeNyquist()) return (ParametricParameterMin, ParametricParameterMax);
            var min = XAxisResultScale == ResultScale.Linear ? Xmin : XminLog;
            var max = XAxisResultScale == ResultScale.Linear ? Xmax : XmaxLog;
            return (min, max);
        }

        /// <summary>
        /// Each assignment goes through its setter, so it is ordered against the partner's value at
        /// that moment and raises its own notifications. Null values in range clear the matching
        /// ends. The max of a pair is assigned first when the new min is not below the current max.
        /// </summary>
        public void SetRange(AxisSettings range)
        {
            // Each pair receives this object's current max, so SetOrdered can choose the
            // assignment order before either end changes.
            SetOrdered(range.Xmin, range.Xmax, Xmax, v => Xmin = v, v => Xmax = v);

            SetOrdered(range.XminLog, range.XmaxLog, XmaxLog, v => XminLog = v, v => XmaxLog = v);

            SetOrdered(range.Ymin, range.Ymax, Ymax, v => Ymin = v, v => Ymax = v);
            SetOrdered(range.YminLog, range.YmaxLog, YmaxLog, v => YminLog = v, v => YmaxLog = v);

            SetOrdered(range.YminRight, range.YmaxRight, YmaxRight, v => YminRight = v, v => YmaxRight = v);
            SetOrdered(range.YminRightLog, range.YmaxRightLog, YmaxRightLog, v => YminRightLog = v, v => YmaxRightLog = v);

            SetOrdered(range.ParametricParameterMin, range.ParametricParameterMax, ParametricParameterMax, v => ParametricParameterMin = v, v => ParametricParameterMax = v);
        }

        /// <summary>
        /// Setting min first when it lies at or above the current max would make SetMinimum swap
        /// the pair. Take current 1..5 and new 10..20, with values further apart than
        /// equalityResolution: min first gives 5..10 and then 5..20, while max first gives 1..20
        /// and then 10..20. The other order matters too. For current 1..5 and new 0..0.5, min first
        /// gives 0..5 and then 0..0.5; max first would swap to 0.5..1 and end at 0..1.
        /// </summary>
        private static void SetOrdered(double? min, double? max, double? currentMax, Action<double?> setMin, Action<double?> setMax)
        {
            // If min or currentMax is null this comparison is false, so min is assigned first.
            if (min >= currentMax)
            {
                setMax(max);
                setMin(min);
            }
            else
            {
                setMin(min);
                setMax(max);
            }
        }
        
        /// <summary>
        /// Writes the X pair of the given scale straight through the helpers, bypassing the public
        /// setters. There is no ChangeLock, no equality check, no HasXValues notification, and no
        /// logKeepCondition even for the logarithmic pair. The locals serve as partner ends, so max
        /// is compared only with double.MinValue and min only with double.MaxValue. The new ends
        /// are therefore never ordered against each other or the stored ends; for example, min 3
        /// and max 7 store 3..7 as given.
        /// </summary>
        public void SetXRange(double min, double max, ResultScale scale)
        {
            double? initial = double.MinValue;
            double? final = double.MaxValue;

            if (scale == ResultScale.Linear)
            {
                SetMaximum(max, ref initial, ref xMax, nameof(Xmin), nameof(Xmax));
                SetMinimum(min, ref xMin, ref final, nameof(Xmin), nameof(Xmax));
            }
            else
            {
                SetMaximum(max, ref initial, ref xMaxLog, nameof(XminLog), nameof(XmaxLog));
                SetMinimum(min, ref xMinLog, ref final, nameof(XminLog), nameof(XmaxLog));
            }

        }

        /// <summary>
        /// Uses the same approach as SetXRange for the Y pair chosen by isRightAxis and scale. The
        /// locals are fresh on each call, so neither new end is compared with the other.
        /// </summary>
        public void SetYRange(double min, double max, ResultScale scale, bool isRightAxis)
        {
            double? initial = double.MinValue;
            double? final = double.MaxValue;

            if (isRightAxis)
            {
                if (scale == ResultScale.Linear)
                {
                    SetMaximum(max, ref initial, ref yMaxRight, nameof(YminRight), nameof(YmaxRight));
                    SetMinimum(min, ref yMinRight, ref final, nameof(YminRight), nameof(YmaxRight));
                }
                else
                {
                    SetMaximum(max, ref initial, ref yMaxRightLog, nameof(YminRightLog), nameof(YmaxRightLog));
                    SetMinimum(min, ref yMinRightLog, ref final, nameof(YminRightLog), nameof(YmaxRightLog));
                }

            }
            else
            {
                if (scale == ResultScale.Linear)
                {
                    SetMaximum(max, ref initial, ref yMax, nameof(Ymin), nameof(Ymax));
                    SetMinimum(min, ref yMin, ref final, nameof(Ymin), nameof(Ymax));
                }
                else
                {
                    SetMaximum(max, ref initial, ref yMaxLog, nameof(YminLog), nameof(YmaxLog));
                    SetMinimum(min, ref yMinLog, ref final, nameof(YminLog), nameof(YmaxLog));
                }

            }
        }

        
        /// <summary>
        /// This is the rule for a minimum. Null clears only the minimum and leaves max alone. A
        /// value below max, or any value when max is null, is stored unless keepCondition rejects
        /// it. A value above max swaps the pair: 1..5 with value 8 becomes 5..8.
        /// </summary>
        private void SetMinimum(double? value, ref double? min, ref double? max, string minName, string maxName, Func<double?, bool> keepCondition = null)
        {
            if (value == null)
            {
                min = null;
                OnPropertyChanged(minName);
                return;
            }

            // If the value matches max within the tolerance, the minimum moves below it by a tenth
            // of its size; with max 5, a value of 5 gives 4.5 as long as 5 is not within the
            // tolerance of zero. A value near zero leaves min unchanged, because a tenth of it
            // would not separate the ends.
            if (value.EqualsTo(max, equalityResolution))
            {
                // Math.Abs keeps the widening downward for negative values: -2 gives -2.2.
                min = value.EqualsTo(0, equalityResolution) ? min : value - Math.Abs(value.Value * 0.1);
            }
            else if (max == null || value < max)
            {
                min = keepCondition != null && keepCondition(value) ? min : value;
            }
            else
            {
                min = max;
                max = value;
                OnPropertyChanged(maxName);
            }
            // The minimum's name is raised in every branch; the null branch raises it before
            // returning. The maximum's name is raised only after a swap.
            OnPropertyChanged(minName);
        }

        /// <summary>
        /// Mirrors SetMinimum in the upward direction. A value equal to min within the tolerance
        /// widens upward, so min 5 with value 5 gives 5.5 when 5 is not near zero. A value below
        /// min swaps the pair, so 1..5 with value 0.5 becomes 0.5..1.
        /// </summary>
        private void SetMaximum(double? value, ref double? min, ref double? max, string minName, string maxName, Func<double?, bool> keepCondition = null)
        {
            if (value == null)
            {
                max = null;
                OnPropertyChanged(maxName);
                return;
            }
            
            if (value.EqualsTo(min, equalityResolution))
            {
                // With Math.Abs the maximum always moves upward: -2 gives -1.8, which lies above
                // -2.
                max = value.EqualsTo(0, equalityResolution) ? max : value + Math.Abs(value.Value * 0.1);
            }
            else if (min == null ||value > min)
            {
                max = keepCondition != null && keepCondition(value) ? max : value;
            }
            else
            {
                max = min;
                min = value;
                OnPropertyChanged(minName);
            }
            // The maximum's name is raised in every branch; the minimum's name is raised only
            // after a swap.
            OnPropertyChanged(maxName);
        }
    }
}
