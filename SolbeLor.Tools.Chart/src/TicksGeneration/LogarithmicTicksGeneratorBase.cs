/*
 * Maintains custom tick marks and labels on the axes of an XY chart view. Initialize hooks the
 * chart's Loaded event and, once the chart is loaded, registers per-axis handlers; each range or
 * scale-type change then rebuilds that axis's ticks. For non-linear axes, the rebuild places
 * labelled major ticks at every power of ten inside the range and divides each full decade into
 * nine steps; when no power of ten fits, it uses a leading-digit or nice-number spacing. Linear
 * axes keep the chart's own ticks, but other non-logarithmic axes have their labels formatted
 * through FormatValueLabel using the stored major tick spacing. Subclasses supply BeginChartUpdate
 * and EndChartUpdate to bracket each batch, and Dispose removes the handlers.
 */
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Chart.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.Tools.Chart.TicksGeneration {
    /// <summary>
    /// Template class for generating the ticks for the chart axis. Use for example the DefaultLogarithmicTicksGenerator.
    /// </summary>
    public abstract class LogarithmicTicksGeneratorBase : IDisposable {
        #region Fields

        /// <summary>
        /// Major tick spacing of each axis as read from the chart's own ticks. It is stored at
        /// initialization and on each range change, and read by FormatValueLabel; it is null when
        /// the axis has fewer than two major ticks.
        /// </summary>
        private readonly Dictionary<AxisBase, double?> nonCustomDeltas;
        /// <summary>
        /// Budget of minor grid lines across a whole axis, scaled by screen share in the axis-aware
        /// CalculateDeltaTicks.
        /// </summary>
        private readonly int defaultMaximumGridLines = 20;

        /// <summary>
        /// Kept so that the same handler can be removed before re-subscribing and on Dispose.
        /// </summary>
        private GlobalEventHandler<EventArgs<AxisXYBase>> scaleTypeChangedHandler;
        private bool isChartLoaded;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chart">The ICustomTicksChart instance containing the Arction LightningChartUltimate</param>
        protected LogarithmicTicksGeneratorBase(ICustomTicksChart chart, bool showScientificNotation = true) {
            this.nonCustomDeltas = new Dictionary<AxisBase, double?>();
            this.ScientificNotation = showScientificNotation;
            this.Chart = chart;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Passed to FormatAxisLabel for every label this generator writes. When false, values
        /// whose power of ten is 0 or -1 print plainly, and others use the "mantissa e exponent"
        /// form.
        /// </summary>
        public bool ScientificNotation { get; }

        /// <summary>
        /// Gets the chart to which the generator is attached
        /// </summary>
        public ICustomTicksChart Chart { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize Ticks
        /// </summary>
        public void Initialize() {
            // Chart_Loaded is subscribed even when the chart is already loaded. If it is loaded
            // now, axes are initialized at once inside this method's own update bracket, hence the
            // false argument.
            try {
                this.BeginChartUpdate();
                this.isChartLoaded = this.Chart.Chart.IsLoaded;
                this.Chart.Chart.Loaded += this.Chart_Loaded;

                if(this.isChartLoaded) {
                    this.InitializeAxes(false);
                }
            }
            finally {
                this.EndChartUpdate();
            }
        }

        /// <summary>
        /// Unsubscribes from every X and Y axis; the collections are copied with ToArray before
        /// iterating.
        /// </summary>
        public virtual void Dispose() {
            this.Chart.ScaleTypeChanged?.Remove(this.scaleTypeChangedHandler);
            this.Chart.Chart.Loaded -= this.Chart_Loaded;
            foreach(AxisX item in this.Chart.View.XAxes.ToArray()) {
                item.RangeChanged -= this.RangeChanged;
                item.FormatValueLabel -= this.FormatValueLabel;
            }
            foreach(AxisY item in this.Chart.View.YAxes.ToArray()) {
                item.RangeChanged -= this.RangeChanged;
                item.FormatValueLabel -= this.FormatValueLabel;
            }
        }

        /// <summary>
        /// Hook for subclasses to transform a value before it is turned into a label; the default
        /// returns it unchanged.
        /// </summary>
        protected virtual double FormatLabelPreProcessing(double value, AxisBase axis) {
            return value;
        }

        /// <summary>
        /// Signals the start of performing modifications to the Chart
        /// </summary>
        protected abstract void BeginChartUpdate();

        /// <summary>
        /// Signals the end of performing modifications to the Chart
        /// </summary>
        protected abstract void EndChartUpdate();

        /// <summary>
        /// Decimals come from the stored spacing, and values smaller in magnitude than 1/10000 of
        /// that spacing are passed on as 0, e.g. with spacing 0.5 a residue of 1e-17 becomes 0.
        /// With no stored spacing the threshold is 0, so nothing is zeroed.
        /// </summary>
        protected virtual string FormatValueLabel(object sender, FormatValueLabelEventArgs e) {
            double? delta = this.nonCustomDeltas[e.Axis];
            int? numberOfDecimals = default(int?);
            if(delta != null) {
                numberOfDecimals = delta.Value.DisplayResolution();
            }

            return this.FormatLabel(delta.GetValueOrDefault() / 10000 > Math.Abs(e.Value) ? 0 : e.Value, e.Axis, numberOfDecimals);
        }

        /// <summary>
        /// Wires up the first X axis and all Y axes. Remove-then-add keeps each handler subscribed
        /// once when this runs again on a later Loaded event, the spacing is stored before labels
        /// are hooked, and ticks are rebuilt without nested update brackets.
        /// </summary>
        private void InitializeAxes(bool triggerChartUpdate) {
            try {
                if(triggerChartUpdate) {
                    this.BeginChartUpdate();
                }

                this.Chart.ScaleTypeChanged?.Remove(this.scaleTypeChangedHandler);
                this.scaleTypeChangedHandler = new GlobalEventHandler<EventArgs<AxisXYBase>>(this, this.ScalingTypeChanged, 100, false);
                this.Chart.ScaleTypeChanged.Subscribe(this.scaleTypeChangedHandler);

                //X
                this.Chart.View.XAxes[0].RangeChanged -= this.RangeChanged;
                this.Chart.View.XAxes[0].RangeChanged += this.RangeChanged;

                this.Chart.View.XAxes[0].FormatValueLabel -= this.FormatValueLabel;
                this.nonCustomDeltas[this.Chart.View.XAxes[0]] = this.Chart.View.XAxes[0].DeltaMajorTick();
                // Logarithmic axes get their labels from custom ticks, so only other scale types
                // use FormatValueLabel; the Y loop below applies the same rule.
                if(this.Chart.Chart.ViewXY.XAxes[0].ScaleType != ScaleType.Logarithmic) {
                    this.Chart.View.XAxes[0].FormatValueLabel += this.FormatValueLabel;
                }
                this.CreateTicks(this.Chart.View.XAxes[0], false);

                //Y
                foreach(AxisY item in this.Chart.View.YAxes.ToArray()) {
                    this.nonCustomDeltas[item] = item.DeltaMajorTick();

                    item.RangeChanged -= this.RangeChanged;
                    item.RangeChanged += this.RangeChanged;
                    item.FormatValueLabel -= this.FormatValueLabel;
                    if(item.ScaleType != ScaleType.Logarithmic) {
                        item.FormatValueLabel += this.FormatValueLabel;
                    }
                    this.CreateTicks(item, false);
                }
            }
            finally {
                if(triggerChartUpdate) {
                    this.EndChartUpdate();
                }
            }
        }

        /// <summary>
        /// Re-initializes on each Loaded event and opens its own update bracket, since no caller
        /// has opened one.
        /// </summary>
        private void Chart_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.isChartLoaded = this.Chart.Chart.IsLoaded;
            this.InitializeAxes(true);
        }

        /// <summary>
        /// Refreshes the stored spacing before rebuilding, so labels follow the new range. An axis
        /// that is not an AxisXYBase becomes null, and CreateTicks ignores it.
        /// </summary>
        private void RangeChanged(object sender, RangeChangedEventArgs e) {
            this.nonCustomDeltas[e.Axis] = e.Axis.DeltaMajorTick();
            this.CreateTicks(e.Axis as AxisXYBase, true);
        }

        /// <summary>
        /// Re-decides whether the axis uses FormatValueLabel and rebuilds its ticks; with a null
        /// axis, only the bracket is opened and closed.
        /// </summary>
        private void ScalingTypeChanged(object sender, EventArgs<AxisXYBase> e) {
            try {
                this.BeginChartUpdate();
                if(e.Value != null) {
                    e.Value.FormatValueLabel -= this.FormatValueLabel;
                    if(e.Value.ScaleType != ScaleType.Logarithmic) {
                        e.Value.FormatValueLabel += this.FormatValueLabel;
                    }
                    this.CreateTicks(e.Value, false);
                }
            }
            finally {
                this.EndChartUpdate();
            }
        }

        /// <summary>
        /// Initializes the custom axis ticks and sets the settings for the specified axis
        /// </summary>
        private void InitializeAxis(AxisXYBase axis) {
            // Clearing first keeps a rebuild from stacking on old ticks. Custom ticks and
            // automatic label formatting are switched oppositely, so linear axes keep the chart's
            // automatic ticks.
            axis.CustomTicks?.Clear();
            axis.CustomTicksEnabled = (axis.ScaleType != ScaleType.Linear);
            axis.AutoFormatLabels = (axis.ScaleType == ScaleType.Linear);
            if(axis.CustomTicksEnabled && axis.CustomTicks == null) {
                axis.CustomTicks = new List<CustomAxisTick>();
            }
        }

        /// <summary>
        /// Collects every power of ten inside [Minimum, Maximum], scanning exponents from Minimum's
        /// decade to Maximum's. For 3 to 2500, exponents 0 to 3 give 1, 10, 100 and 1000, and 1 is
        /// dropped; for 20 to 80, only 10 is tried and the list is empty.
        /// </summary>
        private List<double> CalculateMajorTicks(AxisXYBase axis) {
            List<double> result = new List<double>();

            double min = axis.Minimum;
            double max = axis.Maximum;

            Tuple<double, double> normedMinimum = min.NormedValue();
            Tuple<double, double> normedMaximum = max.NormedValue();

            for(int i = (int)normedMinimum.Item2; i <= (int)normedMaximum.Item2; i++) {
                double tick = Math.Pow(10, i);
                if(tick >= min && tick <= max) {
                    result.Add(tick);
                }
            }

            return result;
        }

        /// <summary>
        /// Linear axes return right after InitializeAxis has switched custom ticks off. Other axes
        /// get decade ticks when at least one power of ten is in range, and otherwise go to
        /// FillNoDecades.
        /// </summary>
        private void CreateTicks(AxisXYBase axis, bool triggerChartUpdate) {
            try {
                if(triggerChartUpdate) {
                    this.BeginChartUpdate();
                }
                if(axis == null) {
                    return;
                }

                this.InitializeAxis(axis);
                if(axis.ScaleType == ScaleType.Linear) {
                    return;
                }

                List<double> majorTicks = this.CalculateMajorTicks(axis);
                if(majorTicks.Any()) {
                    this.FillLogarithmicDecades(axis, majorTicks);
                }
                else {
                    this.FillNoDecades(axis);
                }
            }
            finally {
                if(triggerChartUpdate) {
                    this.EndChartUpdate();
                }
            }
        }

        /// <summary>
        /// Tells whether leading-digit steps give at least numberOfTicks ticks, and more than two
        /// decades always pass. Within one decade the mantissas are subtracted (20 to 80: 8 - 2 =
        /// 6), and across decades the upper mantissa is scaled by 10 (50 to 300: 30 - 5 = 25). For
        /// 20 to 28, the result 0.8 fails a threshold of 4.
        /// </summary>
        private bool CanDrawLogBasedSubScale(double min, double max, int numberOfTicks = 4) {
            Tuple<double, double> normedMinimum = min.NormedValue();
            Tuple<double, double> normedMaximum = max.NormedValue();

            double decadesCount = Math.Abs(normedMaximum.Item2 - normedMinimum.Item2);
            if(decadesCount > 2) {
                return true;
            }

            double scaledDelta;
            if(decadesCount.Equals(0)) {
                scaledDelta = normedMaximum.Item1 - normedMinimum.Item1;
            }
            else {
                scaledDelta = normedMaximum.Item1 * 10 - normedMinimum.Item1;
            }
            return scaledDelta >= numberOfTicks;
        }

        /// <summary>
        /// With enough leading-digit steps, a range such as 20 to 80 snaps to 20 and 80 and steps
        /// by 10 (20, 30, ..., 80), all labelled; otherwise nice-number ticks are used.
        /// </summary>
        private void FillNoDecades(AxisXYBase axis) {
            double min = axis.Minimum;
            double max = axis.Maximum;

            bool canDrawLogScaleTicks = this.CanDrawLogBasedSubScale(min, max, 4);
            if(canDrawLogScaleTicks) {
                double subDecadeStart = this.GetNearestRightTick(axis.Minimum);
                double subDecadeEnd = this.GetNearestLeftTick(axis.Maximum);
                double delta = Math.Pow(10, min.NormedValue().Item2);
                this.FillSubDecade(axis, subDecadeStart, subDecadeEnd, delta, true);
            }
            else {
                this.FillLogScaleIndependentTicks(axis, min, max);
            }
        }

        /// <summary>
        /// Places labelled ticks with a nice spacing for at most ten ticks. For 20 to 28 the
        /// spacing is 1 and niceMin is 20, so ceil(8/1) = 8 candidates, 20 through 27, are tried,
        /// keeping those inside the range.
        /// </summary>
        private void FillLogScaleIndependentTicks(AxisXYBase axis, double min, double max) {
            double range;
            double deltaTicks;
            double niceMin;
            double niceMax;

            this.CalculateAxisNumbers(min, max, 10, out range, out deltaTicks, out niceMin, out niceMax);

            double tick = niceMin;

            int ticks = (int)Math.Ceiling((max - niceMin) / deltaTicks);
            int? numbersDisplayResolution = deltaTicks.DisplayResolution();
            for(int i = 0; i < ticks; i++) {
                if(tick >= min && tick <= max) {
                    this.CreateSubTick(axis, tick, true, numbersDisplayResolution);
                }
                tick += deltaTicks;
            }
        }

        /// <summary>
        /// Fraction of the axis's pixel length from Minimum to value, 0 at Minimum and 1 at
        /// Maximum, so on a logarithmic axis it follows screen distance. Other axis types give NaN.
        /// </summary>
        private float GetLeftToRightRatio(AxisXYBase axis, double value) {
            if(axis is AxisX) {
                AxisX x = (AxisX)axis;
                float coordinateValue = x.ValueToCoord(value, true);
                float coordinateMin = x.ValueToCoord(axis.Minimum, true);
                float coordinateMax = x.ValueToCoord(axis.Maximum, true);
                return (coordinateValue - coordinateMin) / (coordinateMax - coordinateMin);
            }
            if(axis is AxisY) {
                AxisY y = (AxisY)axis;
                float coordinateValue = y.ValueToCoord(value, true);
                float coordinateMin = y.ValueToCoord(axis.Minimum, true);
                float coordinateMax = y.ValueToCoord(axis.Maximum, true);
                return (coordinateValue - coordinateMin) / (coordinateMax - coordinateMin);
            }
            return float.NaN;
        }

        /// <summary>
        /// Computes the spacing for one side of a lone major tick: the 20-line budget is scaled by
        /// that side's screen share and rounded. For example, a tick at 30% gives 6 lines on the
        /// left and 14 on the right. One line or fewer returns false and leaves deltaTicks at 0 for
        /// the caller to replace.
        /// </summary>
        private bool CalculateDeltaTicks(AxisXYBase axis, double majorTick, bool isLeft, out int minorTickCount, out double deltaTicks) {
            deltaTicks = 0;
            minorTickCount = 0;

            int maximumGridLines = this.defaultMaximumGridLines;
            float ratioFromLeftMajorToRight = GetLeftToRightRatio(axis, majorTick);

            double min = axis.Minimum;
            double max = majorTick;
            if(!isLeft) {
                min = majorTick;
                max = axis.Maximum;
                ratioFromLeftMajorToRight = 1 - ratioFromLeftMajorToRight;
            }

            maximumGridLines = (int)Math.Round(maximumGridLines * ratioFromLeftMajorToRight, 0);

            if(maximumGridLines <= 1) {
                return false;
            }

            deltaTicks = this.CalculateDeltaTicks(min, max, maximumGridLines);
            double minorTickCountD = (max - min) / deltaTicks;
            minorTickCount = (int)Math.Ceiling(minorTickCountD);
            return true;
        }

        /// <summary>
        /// Adds ticks from start to end inclusive in steps of delta, with decimals derived from
        /// delta; a NaN bound adds none.
        /// </summary>
        private void FillSubDecade(AxisXYBase axis, double subDecadeStart, double subDecadeEnd, double delta, bool showLabels) {
            int? displayResolution = delta.DisplayResolution();
            for(double subTick = subDecadeStart; subTick <= subDecadeEnd; subTick += delta) {
                this.CreateSubTick(axis, subTick, showLabels, displayResolution);
            }
        }

        /// <summary>
        /// One ninth of the span between two major ticks, so 10 to 100 steps by 10 and leaves 20 to
        /// 90 between them.
        /// </summary>
        private double CalculateDeltaTicks(double minMajorTick, double maxMajorTick) {
            double decade = (maxMajorTick - minMajorTick);
            return decade / 9.0;
        }

        /// <summary>
        /// Returns the grid point startTick + k·deltaTicks nearest to value without passing it, on
        /// either side. Start 100 with step 10 and value 37 gives 40; start 1000 with step 1000 and
        /// value 2500 gives 2000. Equal value and startTick give NaN.
        /// </summary>
        private double GetNearestTick(double value, double startTick, double deltaTicks) {
            if(value < startTick) {
                return startTick - Math.Floor((startTick - value) / deltaTicks) * deltaTicks;
            }
            else if(value > startTick) {
                return startTick + Math.Floor((value - startTick) / deltaTicks) * deltaTicks;
            }
            return double.NaN;
        }

        /// <summary>
        /// Rounds down at the leading digit: 2500 gives 2000 and 0.037 gives 0.03.
        /// </summary>
        private double GetNearestLeftTick(double value) {
            Tuple<double, double> normedValue = value.NormedValue();
            return Math.Floor(normedValue.Item1) * Math.Pow(10, normedValue.Item2);
        }

        /// <summary>
        /// Rounds up at the leading digit: 2500 gives 3000, and 20 stays 20.
        /// </summary>
        private double GetNearestRightTick(double value) {
            Tuple<double, double> normedValue = value.NormedValue();
            return Math.Ceiling(normedValue.Item1) * Math.Pow(10, normedValue.Item2);
        }

        /// <summary>
        /// Adds minor ticks above the last power of ten up to Maximum, stepping by a ninth of the
        /// next decade. With last tick 1000 and Maximum 2500, the step is 1000 and only 2000 is
        /// added. Labels appear only when there is a single major tick.
        /// </summary>
        private void FillRightSideLogarithmicDecade(AxisXYBase axis, List<double> majorTicks) {
            double lastMajorTick = majorTicks.Last();
            double delta = lastMajorTick * 10;
            if(lastMajorTick >= axis.Maximum) {
                return;
            }

            double deltaTicks = this.CalculateDeltaTicks(lastMajorTick, delta);

            bool lastTick = majorTicks.Count < 2;
            // With one major tick and less than one leading-digit step beyond it (1000 to 1800:
            // 1.8 - 1 = 0.8), the decade step of 1000 would add no ticks. A screen-share nice
            // spacing is tried instead, e.g. 14 lines give a spacing of 100 and ticks 1100 to
            // 1800.
            if(majorTicks.Count == 1) {
                if(!this.CanDrawLogBasedSubScale(lastMajorTick, axis.Maximum, 1)) {
                    int innerTicks;
                    if(!this.CalculateDeltaTicks(axis, lastMajorTick, false, out innerTicks, out deltaTicks)) {
                        deltaTicks = this.CalculateDeltaTicks(lastMajorTick, delta);
                    }
                }
            }

            double subDecadeEnd = this.GetNearestTick(axis.Maximum, lastMajorTick, deltaTicks);
            double subDecadeStart = lastMajorTick + deltaTicks;
            this.FillSubDecade(axis, subDecadeStart, subDecadeEnd, deltaTicks, lastTick);
        }

        /// <summary>
        /// Mirrors the right side below the first power of ten: with first tick 10 and Minimum 3,
        /// the step is 1 and ticks run from 3 to 9.
        /// </summary>
        private void FillLeftSideLogarithmicDecade(AxisXYBase axis, List<double> majorTicks) {
            double firstTick = majorTicks[0];
            double delta = firstTick / 10;
            if(firstTick <= axis.Minimum) {
                return;
            }

            double deltaTicks = this.CalculateDeltaTicks(delta, firstTick);

            bool lastTick = majorTicks.Count < 2;
            if(majorTicks.Count == 1) {
                if(!this.CanDrawLogBasedSubScale(axis.Minimum, firstTick, 1)) {
                    int innerTicks;
                    if(!this.CalculateDeltaTicks(axis, firstTick, true, out innerTicks, out deltaTicks)) {
                        deltaTicks = this.CalculateDeltaTicks(delta, firstTick);
                    }
                }
            }

            double subDecadeEnd = firstTick - deltaTicks;
            double subDecadeStart = this.GetNearestTick(axis.Minimum, firstTick, deltaTicks);
            this.FillSubDecade(axis, subDecadeStart, subDecadeEnd, deltaTicks, lastTick);
        }

        /// <summary>
        /// Fills each gap between consecutive powers of ten with ticks one ninth of the gap apart.
        /// The loop runs only with two or more major ticks, so these ticks are never labelled.
        /// </summary>
        private void FillCenterLogarithmicDecades(AxisXYBase axis, List<double> majorTicks) {
            bool lastTick = majorTicks.Count < 2;
            for(int i = 0; i < majorTicks.Count - 1; i++) {
                double startDecade = majorTicks[i];
                double stopDecade = majorTicks[i + 1];
                double deltaTicks = this.CalculateDeltaTicks(startDecade, stopDecade);

                this.FillSubDecade(axis, startDecade + deltaTicks, stopDecade - deltaTicks, deltaTicks, lastTick);
            }
        }

        /// <summary>
        /// Major ticks are created with two decimals before the minor ticks. The side fillers
        /// return early when the first or last power of ten lies on or beyond the axis bound.
        /// </summary>
        private void FillLogarithmicDecades(AxisXYBase axis, List<double> majorTicks) {
            majorTicks.ForEach(t => this.CreateMajorTick(axis, t, 2));

            this.FillLeftSideLogarithmicDecade(axis, majorTicks);

            this.FillCenterLogarithmicDecades(axis, majorTicks);

            this.FillRightSideLogarithmicDecade(axis, majorTicks);
        }

        /// <summary>
        /// Major and minor ticks differ only in label and in taking length and color from the major
        /// or minor division style. Both rely on the CustomTicks list that InitializeAxis creates
        /// before every tick fill.
        /// </summary>
        private void CreateMajorTick(AxisXYBase axis, double value, int? numberOfDecimals) {
            string valueString = this.FormatLabel(value, axis, numberOfDecimals);
            CustomAxisTick tick = new CustomAxisTick(axis, value, valueString, axis.MajorDivTickStyle.LineLength, true, axis.MajorDivTickStyle.Color, this.GetCustomTickStyle(axis));
            axis.CustomTicks.Add(tick);
        }

        private void CreateSubTick(AxisXYBase axis, double value, bool showLabel = true, int? numberOfDecimals = default(int?)) {
            string valueString = showLabel ? this.FormatLabel(value, axis, numberOfDecimals) : string.Empty;
            CustomAxisTick tick = new CustomAxisTick(axis, value, valueString, axis.MinorDivTickStyle.LineLength, true, axis.MinorDivTickStyle.Color, this.GetCustomTickStyle(axis));
            axis.CustomTicks.Add(tick);
        }

        /// <summary>
        /// Y axes not aligned right draw ticks on the left; all X axes and right-aligned Y axes use
        /// the right style.
        /// </summary>
        private CustomTickStyle GetCustomTickStyle(AxisXYBase axis) {
            AxisY y = axis as AxisY;
            if(y != null) {
                if(y.Alignment != AlignmentHorizontal.Right) {
                    return CustomTickStyle.Left;
                }
                return CustomTickStyle.Right;
            }

            return CustomTickStyle.Right;
        }

        /// <summary>
        /// Every label passes through the subclass hook before formatting.
        /// </summary>
        private string FormatLabel(double labelValue, AxisBase axis, int? numberOfDecimals = default(int?)) {
            double value = this.FormatLabelPreProcessing(labelValue, axis);
            return value.FormatAxisLabel(numberOfDecimals, this.ScientificNotation);
        }

        /// <summary>
        /// Uses a nice-number scheme: the range is rounded up to 1, 2, 5 or 10 times a power of
        /// ten, and the spacing for maxTicks ticks is rounded to the nearest such value. The bounds
        /// are then snapped outward to multiples of the spacing. For 1000 to 1800 with 14 ticks:
        /// range 1000, spacing 1000/13 ≈ 76.9 rounded to 100, niceMin 1000.
        /// </summary>
        private void CalculateAxisNumbers(double min, double max, int maxTicks, out double range, out double tickSpacing, out double niceMin, out double niceMax) {
            range = this.CalculateRoundedNumber(max - min, false);
            tickSpacing = this.CalculateRoundedNumber(range / (maxTicks - 1), true);
            niceMin = Math.Floor(min / tickSpacing) * tickSpacing;
            niceMax = Math.Ceiling(max / tickSpacing) * tickSpacing;
        }

        /// <summary>
        /// Scales range into [1, 10) by its power of ten and maps the scaled value to 1, 2, 5 or
        /// 10. Rounding mode cuts at 1.5, 3 and 7 (7.69 gives 10), and ceiling mode at 1, 2 and 5
        /// (8 gives 10).
        /// </summary>
        private double CalculateRoundedNumber(double range, bool round) {
            double exponentialDelta = Math.Pow(10, Math.Floor(Math.Log10(range)));
            double scaledDelta = range / exponentialDelta;
            double result = 1;
            if(round) {
                //Possible tick values
                if(scaledDelta < 1.5)
                    result = 1;
                else if(scaledDelta < 3)
                    result = 2;
                else if(scaledDelta < 7)
                    result = 5;
                else
                    result = 10;
            }
            else {
                //Possible tick values
                if(scaledDelta <= 1)
                    result = 1;
                else if(scaledDelta <= 2)
                    result = 2;
                else if(scaledDelta <= 5)
                    result = 5;
                else
                    result = 10;
            }
            return result * exponentialDelta;
        }

        /// <summary>
        /// Returns only the nice spacing from CalculateAxisNumbers.
        /// </summary>
        private double CalculateDeltaTicks(double min, double max, int maxTicks) {
            double range;
            double tickSpacing;
            double niceMin;
            double niceMax;

            this.CalculateAxisNumbers(min, max, maxTicks, out range, out tickSpacing, out niceMin, out niceMax);
            return tickSpacing;
        }

        #endregion
    }
}
