// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting.Axes
{
    /// <summary>Asks the caller for the label text of an axis value.</summary>
    public delegate string FormatValueLabelEventHandler(object sender, FormatValueLabelEventArgs e);

    /// <summary>The axis whose range changed, with its new range.</summary>
    public class RangeChangedEventArgs : EventArgs
    {
        public RangeChangedEventArgs(AxisBase axis, double newMin, double newMax)
        {
            Axis = axis;
            NewMin = newMin;
            NewMax = newMax;
        }

        public AxisBase Axis { get; }

        public double NewMin { get; }

        public double NewMax { get; }
    }

    /// <summary>The axis and the value whose label is asked for.</summary>
    public class FormatValueLabelEventArgs : EventArgs
    {
        public FormatValueLabelEventArgs(AxisBase axis, double value)
        {
            Axis = axis;
            Value = value;
        }

        public AxisBase Axis { get; }

        public double Value { get; }
    }

    /// <summary>A tick the caller places on an axis, with its own label, length and colour.</summary>
    public class CustomAxisTick
    {
        public CustomAxisTick(AxisXYBase axis, double axisValue, string labelText, int length, bool visible, Color color, CustomTickStyle style)
        {
            Axis = axis;
            AxisValue = axisValue;
            LabelText = labelText;
            Length = length;
            Visible = visible;
            Color = color;
            Style = style;
        }

        public AxisXYBase Axis { get; }

        public double AxisValue { get; }

        public string LabelText { get; }

        public int Length { get; }

        public bool Visible { get; }

        public Color Color { get; }

        public CustomTickStyle Style { get; }
    }

    /// <summary>The base of every axis.</summary>
    public abstract class AxisBase
    {
        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// An axis of the XY view: its range (raising RangeChanged when it changes), scale type,
    /// ticks and looks, and the conversion between axis values and pixel coordinates within the
    /// view's graph area.
    /// </summary>
    public abstract class AxisXYBase : AxisBase
    {
        private double minimum;
        private double maximum = 10;

        protected AxisXYBase(ViewXY owner)
        {
            OwnerView = owner;
        }

        public event EventHandler<RangeChangedEventArgs> RangeChanged;

        /// <summary>Asks for label texts of the automatic ticks; raised when labels are drawn, which this stand-in does not do.</summary>
        public event FormatValueLabelEventHandler FormatValueLabel;

        public event MouseEventHandler MouseDown;

        public event MouseEventHandler MouseUp;

        public ViewXY OwnerView { get; }

        public double Minimum
        {
            get => minimum;
            set
            {
                if (!minimum.Equals(value))
                {
                    minimum = value;
                    OnRangeChanged();
                }
            }
        }

        public double Maximum
        {
            get => maximum;
            set
            {
                if (!maximum.Equals(value))
                {
                    maximum = value;
                    OnRangeChanged();
                }
            }
        }

        /// <summary>The range the axis returns to when a zoom is undone.</summary>
        public double RangeRevertMinimum { get; set; }

        public double RangeRevertMaximum { get; set; } = 10;

        public ScaleType ScaleType { get; set; } = ScaleType.Linear;

        public AxisValueType ValueType { get; set; } = AxisValueType.Number;

        public LogLabelsType LogLabelsType { get; set; } = LogLabelsType.PowOf10Ticks;

        /// <summary>The value a logarithmic axis uses in place of zero or a negative value.</summary>
        public double LogZeroClamp { get; set; } = 1e-10;

        public List<CustomAxisTick> CustomTicks { get; set; } = new List<CustomAxisTick>();

        public bool CustomTicksEnabled { get; set; }

        public bool AutoFormatLabels { get; set; } = true;

        public AxisTickStyle MajorDivTickStyle { get; set; } = new AxisTickStyle { LineLength = 8 };

        public AxisTickStyle MinorDivTickStyle { get; set; } = new AxisTickStyle { LineLength = 4 };

        public GridOptions MajorGrid { get; set; } = new GridOptions();

        public GridOptions MinorGrid { get; set; } = new GridOptions { Visible = false };

        public AxisTitle Title { get; } = new AxisTitle();

        public WpfFont LabelsFont { get; set; }

        public float AxisThickness { get; set; } = 3;

        public bool MouseInteraction { get; set; } = true;

        public bool MouseScaling { get; set; } = true;

        /// <summary>Sets both ends of the range at once; RangeChanged is raised once when either changed.</summary>
        public void SetRange(double minimum, double maximum)
        {
            if (this.minimum.Equals(minimum) && this.maximum.Equals(maximum))
            {
                return;
            }

            this.minimum = minimum;
            this.maximum = maximum;
            OnRangeChanged();
        }

        /// <summary>The values of the automatic major ticks within the range, in ascending order.</summary>
        public double[] GetMajorTicks()
        {
            var ticks = new List<double>();
            double low = Math.Min(minimum, maximum);
            double high = Math.Max(minimum, maximum);
            if (double.IsNaN(low) || double.IsInfinity(low) || double.IsNaN(high) || double.IsInfinity(high))
            {
                return ticks.ToArray();
            }

            if (ScaleType == ScaleType.Logarithmic)
            {
                // Powers of ten inside the range.
                if (high <= 0)
                {
                    return ticks.ToArray();
                }

                int first = (int)Math.Ceiling(Math.Log10(Math.Max(low, LogZeroClamp)) - 1e-9);
                int last = (int)Math.Floor(Math.Log10(high) + 1e-9);
                for (int exponent = first; exponent <= last; exponent++)
                {
                    ticks.Add(Math.Pow(10, exponent));
                }

                return ticks.ToArray();
            }

            if (high <= low)
            {
                ticks.Add(low);
                return ticks.ToArray();
            }

            // About ten divisions with a step of 1, 2 or 5 times a power of ten.
            double rough = (high - low) / 10;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double normed = rough / magnitude;
            double step = (normed <= 1 ? 1 : normed <= 2 ? 2 : normed <= 5 ? 5 : 10) * magnitude;
            double start = Math.Ceiling(low / step - 1e-9) * step;
            for (int i = 0; start + i * step <= high + step * 1e-9; i++)
            {
                double tick = start + i * step;
                ticks.Add(Math.Abs(tick) < step * 1e-9 ? 0 : tick);
            }

            return ticks.ToArray();
        }

        /// <summary>The pixel coordinate of an axis value within the view's graph area.</summary>
        public float ValueToCoord(double value, bool useDIP = true)
        {
            Rect area = OwnerView?.GetMarginsRect() ?? Rect.Empty;
            if (area.IsEmpty)
            {
                return 0f;
            }

            double fraction = ToScale(value) - ToScale(minimum);
            double span = ToScale(maximum) - ToScale(minimum);
            fraction = span == 0 ? 0 : fraction / span;
            return (float)PixelOf(area, fraction);
        }

        /// <summary>
        /// The axis value at a pixel coordinate within the view's graph area; false when the view
        /// has no graph area or the axis no range.
        /// </summary>
        public bool CoordToValue(int coord, out double value, bool useDIP = true)
        {
            value = 0;
            Rect area = OwnerView?.GetMarginsRect() ?? Rect.Empty;
            if (area.IsEmpty)
            {
                return false;
            }

            double fraction = FractionOf(area, coord);
            double low = ToScale(minimum);
            double span = ToScale(maximum) - low;
            if (double.IsNaN(fraction) || double.IsNaN(span) || span == 0)
            {
                return false;
            }

            double scaled = low + fraction * span;
            value = ScaleType == ScaleType.Logarithmic ? Math.Pow(10, scaled) : scaled;
            return true;
        }

        /// <summary>The pixel at a fraction (0 at Minimum, 1 at Maximum) of the axis within the area.</summary>
        protected abstract double PixelOf(Rect area, double fraction);

        /// <summary>The fraction of the axis (0 at Minimum, 1 at Maximum) at a pixel within the area.</summary>
        protected abstract double FractionOf(Rect area, double pixel);

        protected virtual void OnRangeChanged()
        {
            RangeChanged?.Invoke(this, new RangeChangedEventArgs(this, minimum, maximum));
        }

        private double ToScale(double value)
        {
            if (ScaleType != ScaleType.Logarithmic)
            {
                return value;
            }

            return Math.Log10(value > 0 ? value : LogZeroClamp);
        }
    }

    /// <summary>The horizontal axis: values grow from the left edge of the graph area to the right.</summary>
    public class AxisX : AxisXYBase
    {
        public AxisX(ViewXY owner)
            : base(owner)
        {
        }

        public XAxisScrollMode ScrollMode { get; set; } = XAxisScrollMode.Scrolling;

        protected override double PixelOf(Rect area, double fraction)
        {
            return area.Left + fraction * area.Width;
        }

        protected override double FractionOf(Rect area, double pixel)
        {
            return area.Width == 0 ? double.NaN : (pixel - area.Left) / area.Width;
        }
    }

    /// <summary>The vertical axis: values grow from the bottom edge of the graph area to the top.</summary>
    public class AxisY : AxisXYBase
    {
        public AxisY(ViewXY owner)
            : base(owner)
        {
        }

        public AlignmentHorizontal Alignment { get; set; } = AlignmentHorizontal.Left;

        public bool AutoDivSpacing { get; set; } = true;

        public double AutoDivSeparationPercent { get; set; } = 20;

        public Color AxisColor { get; set; } = Colors.White;

        public Color LabelsColor { get; set; } = Colors.White;

        protected override double PixelOf(Rect area, double fraction)
        {
            return area.Bottom - fraction * area.Height;
        }

        protected override double FractionOf(Rect area, double pixel)
        {
            return area.Height == 0 ? double.NaN : (area.Bottom - pixel) / area.Height;
        }
    }
}
