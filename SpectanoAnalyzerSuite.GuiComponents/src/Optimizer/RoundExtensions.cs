/*
 * Rounds numbers and axis ranges outward to tidy values. Range.Round sends each complete min/max
 * pair through RoundRange, which picks a power-of-ten level from the pair's span. It then rounds
 * the minimum down and the maximum up at that level using the ref-level Round overload. The other
 * Round overloads find the level from the value itself so that a set number of significant digits
 * is kept.
 */
namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
    public static class RoundExtensions
    {
        /// <summary>
        /// Each axis is rounded only when both its bounds have values; otherwise that axis is left
        /// as it is.
        /// </summary>
        public static Range Round(this Range source, RoundMode mode = RoundMode.Linear, bool newInstance = false)
        {
            // Unless newInstance is set, the source range itself is changed and returned.
            var range = newInstance ? new Range() : source;

            if (range == null)
                return null;

            if ((source.Ymin.HasValue) && (source.Ymax.HasValue))
            {
                var minV = source.Ymin.Value;
                var maxV = source.Ymax.Value;
                var rangeValues = RoundRange(minV, maxV, mode);
                // RoundRange returns the rounded minimum in Y and the rounded maximum in X.
                range.Ymin = rangeValues.Y;
                range.Ymax = rangeValues.X;
            }

            if ((source.Xmin.HasValue) && (source.Xmax.HasValue))
            {
                var minV = source.Xmin.Value;
                var maxV = source.Xmax.Value;
                var rangeValues = RoundRange(minV, maxV, mode);
                range.Xmin = rangeValues.Y;
                range.Xmax = rangeValues.X;
            }

            return range;
        }

        public static System.Windows.Point RoundRange(double minValue, double maxValue, RoundMode mode)
        {
            var range = new System.Windows.Point(minValue, maxValue);
            // A zero span has no level, so the bounds are pushed 0.1 apart instead.
            var diff = System.Math.Abs(maxValue - minValue);
            int? level = 0;
            if (diff.Equals(0))
            {
                range.Y -= 0.1;
                range.X += 0.1;
            }
            else
            {
                // These loops scale the span into [1, 10); level ends as its power of ten, e.g.
                // span 75 gives level 1.
                while (diff >= 10)
                {
                    diff /= 10;
                    level++;
                }

                while ((diff * 10) < 10)
                {
                    diff *= 10;
                    level--;
                }

                // Example: min 12 and max 87 at level 1 become 10 and 90.
                range.Y = Round(minValue, ref level, RoundDirection.Down, mode);
                range.X = Round(maxValue, ref level, RoundDirection.Up, mode);

                // If linear rounding widened the span by more than 1.4 times, the level is lowered
                // by one and both bounds are rounded again at the finer step.
                if ((mode == RoundMode.Linear) && System.Math.Abs(range.Y - range.X) > System.Math.Abs(maxValue - minValue) * 1.4)
                {
                    level--;
                    range.Y = Round(minValue, ref level, RoundDirection.Down, mode);
                    range.X = Round(maxValue, ref level, RoundDirection.Up, mode);
                }
            }

            return range;
        }

        #region Round(double)
        public static double Round(this double source, ref int? level, int valueDigits = 2,
            RoundDirection direction = RoundDirection.Up, RoundMode mode = RoundMode.Linear)
        {
            if (double.IsNaN(source) || source.Equals(0))
                return source;

            var value = System.Math.Abs(source);
            var divider = System.Math.Pow(10, valueDigits);
            if (level != null)
            {
                // A given level sets the rounding step to 10^level, and valueDigits is not used.
                value *= System.Math.Pow(10, -level.Value);
            }
            else
            {
                // With no level, the value is scaled into [10^(valueDigits-1), 10^valueDigits),
                // and the level found is passed back through the ref. For example, 1234 with two
                // digits gives 12.34 at level 2.
                level = 0;
                while (value >= divider)
                {
                    value /= 10;
                    level++;
                }

                while ((value * 10) < divider)
                {
                    value *= 10;
                    level--;
                }
            }

            // Ceiling, less one when rounding down a positive or up a negative, moves the
            // magnitude in the direction asked. For example, 12.34 goes to 13 (Up) or 12 (Down).
            value = System.Math.Ceiling(value);
            if ((direction == RoundDirection.Down) && (source > 0) || (direction == RoundDirection.Up) && (source < 0))
                value--;
            value *= (source < 0) ? -1 : 1;
            value *= System.Math.Pow(10, level.Value);

            // A zero logarithmic result is replaced by a linear, one-digit, downward rounding of
            // the source.
            if ((mode == RoundMode.Logarithmic) && value.Equals(0))
                value = Round(source, 1, RoundDirection.Down, RoundMode.Linear);

            return value;
        }

        public static double Round(this double source, int valueDigits = 2,
            RoundDirection direction = RoundDirection.Up, RoundMode mode = RoundMode.Linear)
        {
            int? level = null;
            return Round(source, ref level, valueDigits, direction, mode);
        }

        /// <summary>
        /// A two-digit setting applies only when level is null.
        /// </summary>
        public static double Round(this double source, ref int? level,
            RoundDirection direction = RoundDirection.Up, RoundMode mode = RoundMode.Linear)
        {
            return Round(source, ref level, 2, direction, mode);
        }
        #endregion
    }
}
