/*
 * Turns axis values into label strings whose number of decimals follows the spacing of the axis
 * ticks. DeltaMajorTick reads the tick spacing from the chart, and DisplayResolution turns a
 * spacing into a decimal count from its power of ten. FormatAxisLabel then picks a format string
 * from the precomputed DisplayFormats table and writes either a plain number or a mantissa with an
 * exponent. FormatValue chains these steps for one value; the static constructor fills the table
 * before GetLabelFormat indexes into it.
 */
using Arction.Wpf.Charting.Axes;
using SolbeLor.Tools.Common;
using SolbeLor.Tools.Common.Units;
using System;
using System.Globalization;
using System.Text;

namespace SolbeLor.Tools.Chart.Helper {
    /// <summary>
    /// Helper class for standard typing labels on the chart
    /// </summary>
    public static class ChartExtensions {
        #region Fields

        /// <summary>
        /// Format strings indexed by the number of optional decimals: entry 0 is "0" and entry 3 is
        /// "0.###". The static constructor fills 28 entries, indices 0 to 27.
        /// </summary>
        public static readonly string[] DisplayFormats;

        /// <summary>
        /// Upper cap on the decimal count from DisplayResolution. It also sets the zero threshold
        /// of 1e-14 and the table size, which is twice this value.
        /// </summary>
        private static readonly int MaximalDisplayResolution = 14;
        /// <summary>
        /// Decimal count used when no spacing is known, and the count kept for spacings of 1 or
        /// more.
        /// </summary>
        private static readonly int MinimalDisplayResolution = 2;
        private static readonly int DisplayFormatsLength;
        private static readonly double MaximalDisplayResolutionValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for static initialization
        /// </summary>
        static ChartExtensions() {
            DisplayFormatsLength = MaximalDisplayResolution * 2;
            MaximalDisplayResolutionValue = Math.Pow(10, -MaximalDisplayResolution);

            DisplayFormats = new string[DisplayFormatsLength];
            for (int i = 0; i < DisplayFormatsLength; i++) {
                DisplayFormats[i] = CreateLabelFormat(i);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calculates the delta of the major ticks
        /// </summary>
        /// <param name="axis">The axis on which the major ticks should be calculated</param>
        public static double? DeltaMajorTick(this AxisBase axis) {
            double? result = null;

            double[] majorDivTicks = null;

            // Only X and Y axes are read; any other axis type leaves the array null, so the method
            // returns null.
            if (axis is AxisY) {
                majorDivTicks = ((AxisY)axis).GetMajorTicks();
            }
            if (axis is AxisX) {
                majorDivTicks = ((AxisX)axis).GetMajorTicks();
            }

            // Fewer than two ticks give no spacing, so null is returned. Otherwise the first gap
            // stands for all, e.g. ticks 0, 0.5 and 1 give 0.5.
            if (majorDivTicks != null && majorDivTicks.Length > 1) {
                result = majorDivTicks[1] - majorDivTicks[0];
            }

            return result;
        }

        /// <summary>
        /// Splits a value into mantissa and decimal exponent using floor(log10|value|): 1234 gives
        /// (1.234, 3), 0.05 gives (5, -2) and -300 gives (-3, 2). For 0, Log10 yields negative
        /// infinity and the mantissa becomes NaN.
        /// </summary>
        public static Tuple<double, double> NormedValue(this double value) {
            double exponential = Math.Floor(Math.Log10(Math.Abs(value)));
            return new Tuple<double, double>(value / Math.Pow(10, exponential), exponential);
        }

        /// <summary>
        /// Decimal count for labels spaced by delta. Spacings of 1 or more keep 2, and smaller ones
        /// need one more than the negated exponent, e.g. 0.05 (exponent -2) gives 3 and 0.5 gives
        /// 2. The result is capped at 14.
        /// </summary>
        public static int? DisplayResolution(this double delta) {
            Tuple<double, double> normedValue = delta.NormedValue();
            int? result = MinimalDisplayResolution;
            if (normedValue.Item2 < 0) {
                result = -(int)normedValue.Item2 + 1; 
            }

            result = Math.Min(result.Value, MaximalDisplayResolution);

            return result;
        }

        /// <summary>
        /// Rounds the mantissa through a format string and rebuilds the value with the original
        /// unit. The rounded mantissa is wrapped again, and its exponent symbol is added to the
        /// original exponent, so a change of magnitude from rounding is carried into the result. A
        /// missing mantissa or any exception returns the input unchanged.
        /// </summary>
        public static DoubleRepresentation Format(this DoubleRepresentation value, string displayFormat) {
            try {
                double? valueMantissa = value.Mantissa;
                int valueExponent = (int)value.ExponentSymbol;
                if (!valueMantissa.HasValue) {
                    return value;
                }

                // The mantissa is written and parsed back with the same CurrentUICulture, so the
                // decimal separator matches on the round trip.
                DoubleRepresentation formattedValue = new DoubleRepresentation(Convert.ToDouble(valueMantissa.Value.ToString(displayFormat, CultureInfo.CurrentUICulture), CultureInfo.CurrentUICulture), string.Empty, isNormed: true);
                double? formattedMantissa = formattedValue.Mantissa;
                int resultExponent = (int)formattedValue.ExponentSymbol + valueExponent;
                
                return new DoubleRepresentation(formattedMantissa * Math.Pow(10, resultExponent), value.Unit, isNormed: true);
            }
            catch {
                return value;
            }
        }

        /// <summary>
        /// Splits the value into mantissa and exponent, then formats the mantissa with the decimal
        /// count widened by GetLabelFormat. It then returns the plain value, a scientific string or
        /// a "mantissa e exponent" string. A missing mantissa yields an empty label, and no decimal
        /// count means 2.
        /// </summary>
        public static string FormatAxisLabel(this double labelValue, int? numberOfDecimals = null, bool scientificNotation = false) {
            DoubleRepresentation result = new DoubleRepresentation(labelValue, string.Empty, isNormed: true);
            int resultExponent = (int)result.ExponentSymbol;
            double? resultMantissa = result.Mantissa;
            if (!resultMantissa.HasValue) {
                return string.Empty;
            }

            if (!numberOfDecimals.HasValue) {
                numberOfDecimals = MinimalDisplayResolution;
            }
            string labelFormat = result.GetLabelFormat(numberOfDecimals);
            string resultValue = resultMantissa.Value.ToString(labelFormat, CultureInfo.CurrentCulture);

            // powerOfTen is the mantissa's own power of ten plus the representation's exponent,
            // i.e. the magnitude of labelValue as split here.
            Tuple<double, double> normedResultMantissa = resultMantissa.Value.NormedValue();
            int powerOfTen = (int)normedResultMantissa.Item2 + resultExponent;

            // Values of magnitude 10^0 are printed directly from labelValue with no exponent, and
            // so are values of magnitude 10^-1 unless scientific notation is requested.
            if((powerOfTen == -1 && !scientificNotation) || powerOfTen == 0) {
                labelFormat = result.GetLabelFormat(numberOfDecimals +  (int)normedResultMantissa.Item2);
                resultValue = labelValue.ToString(labelFormat, CultureInfo.CurrentCulture);
            }
            else if (resultExponent != 0) {
                result = result.Format(labelFormat);
                resultValue = scientificNotation ? result.ToString(labelFormat).Replace(" ", string.Empty) : string.Format("{0}e{1}", resultValue, resultExponent);
            }

            return resultValue;
        }

        /// <summary>
        /// Near-zero values print as "0". A missing delta falls back to the axis's major tick
        /// spacing, and that spacing sets the decimal count passed to FormatAxisLabel.
        /// </summary>
        public static string FormatValue(this AxisXYBase axis, double value, double? delta, bool scientific) {
            if (value.IsZero()) {
                return 0.ToString(CultureInfo.CurrentCulture);
            }

            if (!delta.HasValue) {
                delta = axis.DeltaMajorTick();
            }

            int? numberOfDecimals = default(int?);
            if (delta.HasValue) {
                numberOfDecimals = delta.Value.DisplayResolution();
            }

            return value.FormatAxisLabel(numberOfDecimals, scientific);
        }

        /// <summary>
        /// True when |value| is below 1e-14, which is 10 to the minus MaximalDisplayResolution.
        /// </summary>
        public static bool IsZero(this double value) {
            return (Math.Abs(value) < MaximalDisplayResolutionValue);
        }

        /// <summary>
        /// Picks a DisplayFormats entry. A non-negative exponent adds its digits to the decimals,
        /// e.g. 2 decimals with exponent 3 give index 5 ("0.#####"). A negative exponent raises the
        /// decimals to at least its magnitude, e.g. exponent -4 gives index 4.
        /// </summary>
        private static string GetLabelFormat(this DoubleRepresentation value, int? numberOfDecimals = null) {
            int displayResolution = MinimalDisplayResolution;
            if (numberOfDecimals.HasValue) {
                displayResolution = numberOfDecimals.Value;
            }

            int resultExponent = (int)value.ExponentSymbol;
            if (resultExponent >= 0) {
                displayResolution += resultExponent;
            }
            else {
                displayResolution = Math.Max(displayResolution, -resultExponent);
            }

            return DisplayFormats[displayResolution];
        }

        /// <summary>
        /// Helper method for creating the label formats. Use this only for static initialization
        /// </summary>
        /// <param name="numberOfDecimals">Number of decimals the format should contain</param>
        private static string CreateLabelFormat(int numberOfDecimals) {
            // Zero or fewer decimals yield an integer format.
            if (numberOfDecimals <= 0) {
                return "0";
            }

            // In .NET custom format strings "." marks the decimal point and is shown with the
            // culture's separator; the trailing '#' characters are optional digits.
            const string decimalSeparator = ".";
            return new StringBuilder()
                .Append("0")
                .Append(decimalSeparator)
                .Append('#', numberOfDecimals)
                .ToString();
        }

        #endregion
    }
}
