using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeLor.Tools.Common.Units;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     A number entry with unit: shows the value with an SI prefix (e.g. "1.50 kHz"), takes typed values with or
    ///     without prefix and unit, and steps the value with the arrow keys or the mouse wheel, within
    ///     <see cref="Minimum"/> and <see cref="Maximum"/>.
    /// </summary>
    public class UnitUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(UnitUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged));

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(
            nameof(Unit), typeof(string), typeof(UnitUpDown), new PropertyMetadata(null, OnDisplayChanged));

        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register(
            nameof(Precision), typeof(int), typeof(UnitUpDown), new PropertyMetadata(-1, OnDisplayChanged));

        private const string Prefixes = "fpnµumkMGT";
        private string displayedUnit;
        private string formatString;

        public UnitUpDown()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.Minimum = double.MinValue;
            this.Maximum = double.MaxValue;
            this.AdaptiveResolution = 1;
        }

        /// <summary>
        ///     The value; null when the box is empty.
        /// </summary>
        public double? Value
        {
            get => (double?)this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        /// <summary>
        ///     The unit of the value.
        /// </summary>
        public string Unit
        {
            get => (string)this.GetValue(UnitProperty);
            set => this.SetValue(UnitProperty, value);
        }

        /// <summary>
        ///     The decimals shown; negative shows as many as needed.
        /// </summary>
        public int Precision
        {
            get => (int)this.GetValue(PrecisionProperty);
            set => this.SetValue(PrecisionProperty, value);
        }

        /// <summary>
        ///     The unit shown instead of <see cref="Unit"/>, when set.
        /// </summary>
        public string DisplayedUnit
        {
            get => this.displayedUnit;
            set
            {
                this.displayedUnit = value;
                this.UpdateText();
            }
        }

        /// <summary>
        ///     The number format (e.g. "F2"); it takes precedence over <see cref="Precision"/>.
        /// </summary>
        public string FormatString
        {
            get => this.formatString;
            set
            {
                this.formatString = value;
                this.UpdateText();
            }
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        /// <summary>
        ///     With <see cref="IncrementAdaptively"/>, the smallest step; otherwise unused.
        /// </summary>
        public double AdaptiveResolution { get; set; }

        /// <summary>
        ///     Whether a step changes the second significant digit of the value (e.g. 10 at 1500) instead of the last
        ///     shown decimal.
        /// </summary>
        public bool IncrementAdaptively { get; set; }

        /// <summary>
        ///     Whether the box has the keyboard focus.
        /// </summary>
        public bool HasFocus => this.IsKeyboardFocusWithin;

        private string ShownUnit => string.IsNullOrEmpty(this.DisplayedUnit) ? this.Unit ?? string.Empty : this.DisplayedUnit;

        /// <summary>
        ///     Formats a value as the box shows it.
        /// </summary>
        private string Format(double? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            var representation = new DoubleRepresentation(value, this.ShownUnit, !string.IsNullOrEmpty(this.ShownUnit));
            var format = !string.IsNullOrEmpty(this.FormatString) ? this.FormatString : this.Precision >= 0 ? "F" + this.Precision : "G";
            return $"{representation.Mantissa.Value.ToString(format, CultureInfo.CurrentCulture)} {representation.Symbol}{representation.Unit}".TrimEnd();
        }

        /// <summary>
        ///     Reads a typed value: a number, optionally followed by an SI prefix and the unit. Returns null for empty
        ///     text and false for text that is no number.
        /// </summary>
        private bool TryParse(string text, out double? value)
        {
            value = null;
            var trimmed = (text ?? string.Empty).Trim();
            if (trimmed.Length == 0)
            {
                return true;
            }

            var unit = this.ShownUnit;
            if (unit.Length > 0 && trimmed.EndsWith(unit, StringComparison.Ordinal))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - unit.Length).TrimEnd();
            }

            var exponent = 0;
            var prefixIndex = trimmed.Length > 0 ? Prefixes.IndexOf(trimmed[trimmed.Length - 1]) : -1;
            if (prefixIndex >= 0)
            {
                var prefix = trimmed[trimmed.Length - 1];
                exponent = prefix == 'u' || prefix == 'µ' ? -6 : prefix == 'f' ? -15 : prefix == 'p' ? -12 : prefix == 'n' ? -9 : prefix == 'm' ? -3 : prefix == 'k' ? 3 : prefix == 'M' ? 6 : prefix == 'G' ? 9 : 12;
                trimmed = trimmed.Substring(0, trimmed.Length - 1).TrimEnd();
            }

            if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) &&
                !double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }

            value = number * Math.Pow(10, exponent);
            return true;
        }

        /// <summary>
        ///     The step from the given value upwards (<paramref name="up"/>) or downwards.
        /// </summary>
        private double GetStep(double value, bool up)
        {
            if (!this.IncrementAdaptively)
            {
                return this.Precision >= 0 ? Math.Pow(10, -this.Precision) : 1;
            }

            var magnitude = Math.Abs(value);
            if (magnitude.Equals(0))
            {
                return this.AdaptiveResolution;
            }

            // Stepping down from a power of ten uses the finer step of the decade below, e.g. 1000 → 990.
            var decade = Math.Floor(Math.Log10(magnitude) + 1e-9);
            if (up != value > 0 && Math.Abs(magnitude - Math.Pow(10, decade)) < 1e-9 * magnitude)
            {
                decade--;
            }

            return Math.Max(Math.Pow(10, decade - 1), this.AdaptiveResolution);
        }

        /// <summary>
        ///     Moves the value one step up or down, limited to <see cref="Minimum"/> and <see cref="Maximum"/>.
        /// </summary>
        private void Step(bool up)
        {
            if (!this.TryParse(this.Text, out var typed))
            {
                typed = this.Value;
            }

            var current = typed ?? Math.Max(this.Minimum, Math.Min(this.Maximum, 0));
            var next = current + (up ? 1 : -1) * this.GetStep(current, up);
            this.SetCurrentValue(ValueProperty, this.Limit(next));
            this.UpdateText();
            this.SelectAll();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    this.Step(e.Key == Key.Up);
                    e.Handled = true;
                    break;
                case Key.Return:
                    this.Commit();
                    break;
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (this.IsKeyboardFocusWithin && this.IsEnabled && !this.IsReadOnly)
            {
                this.Step(e.Delta > 0);
                e.Handled = true;
            }

            base.OnMouseWheel(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            this.Commit();
            base.OnLostKeyboardFocus(e);
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UnitUpDown)d).UpdateText();
        }

        private double Limit(double value)
        {
            return Math.Max(this.Minimum, Math.Min(this.Maximum, value));
        }

        /// <summary>
        ///     Takes the typed text as value; text that is no number is replaced by the current value.
        /// </summary>
        private void Commit()
        {
            if (this.TryParse(this.Text, out var typed))
            {
                var value = typed.HasValue ? this.Limit(typed.Value) : (double?)null;
                if (!Equals(value, this.Value))
                {
                    this.SetCurrentValue(ValueProperty, value);
                }
            }

            this.UpdateText();
        }

        private void UpdateText()
        {
            var text = this.Format(this.Value);
            if (this.Text != text)
            {
                this.Text = text;
            }
        }
    }
}
