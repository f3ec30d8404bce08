using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Globalization;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using SolbeLor.SpectanoEngine.Common.Conversion;
using SolbeLor.SpectanoEngine.Common.Units;

namespace SolbeLor.SpectanoEngine.Common.Types
{
	/// <seealso cref="System.Runtime.Serialization.ISerializable" />
	[Serializable]
	[TypeConverter(typeof(IntervalTypeConverter))]
	public class Interval : ISerializable
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="Interval"/> class.
		/// </summary>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		public Interval(double from, double to)
		{
			SetRange(from, to);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Interval"/> class.
		/// </summary>
		/// <param name="from">From.</param>
		/// <param name="includingFrom">if set to <c>true</c> [including value].</param>
		/// <param name="to">To.</param>
		/// <param name="includingTo">if set to <c>true</c> [including value].</param>
		public Interval(double from, bool includingFrom, double to, bool includingTo)
		{
			SetRange(from, includingFrom, to, includingTo);
		}

        public Interval(string intervalString)
        {
            // The strict numeric pattern is tried before the looser ".+" pattern, which is only
            // reached when the bounds are not plain numbers.
            Regex boundaryValuesOnly = new Regex(@"([\[\]])(" + CommonRegularExpressions.NumberPatternNoGrp + @"); ?(" + CommonRegularExpressions.NumberPatternNoGrp + @")([\[\]])", RegexOptions.Compiled);
            Regex boundaryValues = new Regex(@"([\[\]])(.+); ?(.+)([\[\]])", RegexOptions.Compiled);
            Regex boundaryValues2 = new Regex(@"(<|>)(=?) *(" + CommonRegularExpressions.NumberPatternNoGrp + @")", RegexOptions.Compiled);

            if(boundaryValuesOnly.IsMatch(intervalString))
            {
                var m = boundaryValuesOnly.Match(intervalString);

                // Group 1 is the opening bracket and group 4 the closing one; a bracket facing the
                // value means it is included. For example "]1; 5]" gives lower 1 excluded and
                // upper 5 included.
                SetRange(m.Groups[2].Value.ToDouble(true), m.Groups[1].Value == "[", m.Groups[3].Value.ToDouble(true), m.Groups[4].Value == "]");
            }
            else if(boundaryValues.IsMatch(intervalString))
            {
                var m = boundaryValues.Match(intervalString);

                double from, to;

                // Current culture is tried first and invariant culture second, so a text in either
                // number format is accepted.
                if (double.TryParse(m.Groups[2].Value, out from) && double.TryParse(m.Groups[3].Value, out to))
                {
                    SetRange(from, m.Groups[1].Value == "[", to, m.Groups[4].Value == "]");
                }
                else if (double.TryParse(m.Groups[2].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out from) &&
                    double.TryParse(m.Groups[3].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out to))
                {
                    SetRange(from, m.Groups[1].Value == "[", to, m.Groups[4].Value == "]");
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else if (boundaryValues2.IsMatch(intervalString))
            {
                var m = boundaryValues2.Match(intervalString);

                var value = m.Groups[3].Value.ToDouble(true);

                if (m.Groups[1].Value == "<")
                {
                    // "<" makes a range open towards negative infinity and ">" one open towards
                    // positive infinity; "=" includes the value. For example "<=5" gives ]-∞; 5]
                    // and ">3" gives ]3; +∞[.
                    SetRange(double.NegativeInfinity, false, value, m.Groups[2].Value == "=");
                }
                else
                {
                    SetRange(value, m.Groups[2].Value == "=", double.PositiveInfinity, false);
                }
            }
            else if (CommonRegularExpressions.Number.IsMatch(intervalString))
            {
                // A lone number becomes a single-value range that includes its value at both ends.
                var value = intervalString.ToDouble();
                SetRange(value, true, value, true);
            }
            else
            {
                // Every constructor, and with it the implicit conversion from string, throws here
                // when the text matches none of the accepted forms.
                throw new ArgumentException();
            }
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="Interval"/> class.
		/// </summary>
		/// <param name="info">The SerializationInfo object for deserializing the object</param>
		/// <param name="ctxt">StreamingContext</param>
		internal Interval(SerializationInfo info, StreamingContext ctxt)
        {
			// Get information from the object
			this.upperBoundary = info.GetDouble("upperBoundary");
			this.lowerBoundary = info.GetDouble("lowerBoundary");
			this.includingLower = info.GetBoolean("includingLower");
			this.includingUpper = info.GetBoolean("includingUpper");
        }
		#endregion

		#region Data Members

		private double lowerBoundary;
		private double upperBoundary;
		private bool includingLower = true;
		private bool includingUpper = true;

		#endregion

		#region Methods

		public void SetRange(double from, double to)
		{
			SetRange(from, true, to, true);
		}

        public void SetRange(double from, bool includingFrom, double to, bool includingTo)
        {
            // Reversed arguments are swapped together with their inclusion flags, so lower never
            // exceeds upper. For example (5, true, 1, false) gives ]1; 5].
            if(from <= to)
            {
                lowerBoundary = from; upperBoundary = to;
                includingLower = includingFrom; includingUpper = includingTo;
            }
            else
            {
                lowerBoundary = to; upperBoundary = from;
                includingLower = includingTo; includingUpper = includingFrom;
            }
        }
		public void ExpandRange(double value, bool including)
		{
			// A value inside the range changes nothing. A value equal to a boundary can only add
			// that boundary, so [1; 5[ expanded by (5, true) becomes [1; 5]. For a single-value
			// range both flags are updated.
			if (value < lowerBoundary)
			{
				lowerBoundary = value;
				includingLower = including;
			}
			else if (value > upperBoundary)
			{
				upperBoundary = value;
				includingUpper = including;
			}
			else
			{
				if (value == lowerBoundary) includingLower |= including;
				if (value == upperBoundary) includingUpper |= including;
			}
		}

		public void Merge(Interval interval)
		{
			// The second call sees the range already widened by the first.
			ExpandRange(interval.lowerBoundary, interval.includingLower);
			ExpandRange(interval.upperBoundary, interval.includingUpper);
		}
		/// <summary>
		/// Returns a list of values that are within this interval (lowest and higest value can be included or not)
		/// </summary>
		/// <param name="step">Increment</param>
		public List<double> ValueList(double step)
		{
			List<double> result = new List<double>();

			if (step > 0)
			{
				// Positions are built by adding the step over and over, so floating-point drift
				// can shift the last value slightly. A step of zero adds nothing.
				for (double i = lowerBoundary; i <= upperBoundary; i += step)
				{
					result.Add(i);
				}
			}
			else if (step < 0)
			{
				for (double i = upperBoundary; i >= lowerBoundary; i += step)
				{
					result.Add(i);
				}
			}

			if (!includingLower)
			{
				result.RemoveAt(0);
			}

			if (!includingUpper)
			{
				result.RemoveAt(result.Count - 1);
			}

			return result;
		}
		public List<double> ValueList(int numberOfValues)
		{
			return ValueList(numberOfValues, false);
		}
		/// <summary>
		/// Returns a list of values on a logarithmic scale that are within this interval (lowest and higest value can be included or not)
		/// </summary>
		/// <param name="numberOfValues">Number of values to generate within the interval</param>
		public List<double> ValueList(int numberOfValues, bool logarithmic)
		{
			if (logarithmic)
			{
				// Log10 of zero gives negative infinity and of a negative number NaN, so this
				// branch needs both boundaries above zero.
				double lower = Math.Log10(lowerBoundary);
				double upper = Math.Log10(upperBoundary);

				// Dividing by numberOfValues yields numberOfValues + 1 points, both ends included.
				// For example [1; 1000] with 3 gives log 0 to 3, increment 1, and the values 1,
				// 10, 100, 1000.
				double increment = (upper - lower) / (numberOfValues);

				// A tenth of an increment is added to the limit so rounding in the summed exponent
				// does not drop the upper point.
				double upperTolerated = upper + increment / 10;

				List<double> result = new List<double>();

				for (double i = lower; i < upperTolerated; i += increment)
				{
					result.Add(Math.Pow(10, i));
				}

				if (result.Count > 0)
				{
					if (!includingLower)
					{
						result.RemoveAt(0);
					}

					if (!includingUpper)
					{
						result.RemoveAt(result.Count - 1);
					}
				}

				return result;
			}
			else //linear
			{
				// Same point count as the log branch. For example [0; 10] with 5 gives step 2 and
				// the values 0, 2, 4, 6, 8, 10.
				double step = (upperBoundary - lowerBoundary) / numberOfValues;
				if (!(step > 0))
				{
					return ValueList(step);
				}

				List<double> result = new List<double>();

				for (int k = 0; k <= numberOfValues; k++)
				{
					result.Add(k == numberOfValues ? upperBoundary : lowerBoundary + k * step);
				}

				if (!includingLower)
				{
					result.RemoveAt(0);
				}

				if (!includingUpper)
				{
					result.RemoveAt(result.Count - 1);
				}

				return result;
			}
		}

		/// <summary>
		/// Determines whether this interval includes the given value
		/// </summary>
		public bool Includes(double value)
        {
			bool boolLower = includingLower ? value >= lowerBoundary : value > lowerBoundary;
			bool boolUpper = includingUpper ? value <= upperBoundary : value < upperBoundary;
			return boolLower && boolUpper;
        }

		/// <summary>
		/// Determines whether this interval and the interval made by the specified boundaries overlaps
		/// </summary>
		public bool Overlaps(double from, double to)
		{
			return Overlaps(new Interval(from, to));
		}
		/// <summary>
		/// Determines whether this interval and the given interval overlaps (so that we can do a statistical aggregation of t gether).
		/// </summary>
		public bool Overlaps(Interval interval)
		{
            //   WW
            //   DD
            // DDDDD
            // DDWWWWW

            if (interval.upperBoundary < lowerBoundary || interval.lowerBoundary > upperBoundary)
            {
                return false;
            }

            // Inclusion flags are not checked here, so touching ranges such as [0; 1] and ]1; 2]
            // count as overlapping.
            return true;
		}

		#endregion

		#region Properties

		public double SizeOfInterval
		{
			get { return upperBoundary - lowerBoundary; }
			set
			{
				// A non-negative size keeps the lower boundary and moves the upper one. A negative
				// size keeps the upper boundary and moves the lower one, so [2; 5] set to -1
				// becomes [4; 5]. Flags stay as they are.
				if (value >= 0)
				{
					upperBoundary = lowerBoundary + value;
				}
				else
				{
					lowerBoundary = upperBoundary + value;
				}
			}
		}

		public double SizeOfIntervalLog
		{
			get
			{
				return Math.Log10(upperBoundary) - Math.Log10(lowerBoundary);
			}
		}

		public bool IsSingleValue
		{
			get { return SizeOfInterval == 0; }
		}

		public double LowerBoundary
		{
			get { return lowerBoundary; }
		}

		public bool LowerBoundaryIncluded
		{
			get { return includingLower; }
		}

		public double UpperBoundary
		{
			get { return upperBoundary; }
		}

		public bool UpperBoundaryIncluded
		{
			get { return includingUpper; }
		}
		#endregion

		#region Operators

		/// <summary>
		/// Creates an interval, which includes only one value
		/// </summary>
		public static Interval SingleValue(double value)
		{
			return new Interval(value, value);
		}

		public static Interval GreaterThan(double value)
		{
			return GreaterThan(value, false);
		}
		public static Interval GreaterThan(double value, bool orEqual)
		{
			return new Interval(value, orEqual, double.PositiveInfinity, false);
		}

		public static Interval LessThan(double value)
		{
			return LessThan(value, false);
		}
		public static Interval LessThan(double value, bool orEqual)
		{
			return new Interval(double.NegativeInfinity, false, value, orEqual);
		}

		public static IEnumerable<Interval> GetDistinctIntervals(IEnumerable<Interval> intervals)
		{
			return GetDistinctIntervals(intervals, false);
		}
		/// <summary>
		/// Gets all intervals, which doesn't overlap with each other (they are aggregated)
		/// </summary>
		public static IEnumerable<Interval> GetDistinctIntervals(IEnumerable<Interval> intervals, bool sort)
		{
			List<Interval> result = new List<Interval>();

			foreach (Interval intervallum in intervals)
			{
				// Each input joins the first result entry it overlaps, which then absorbs any other
				// entry it has come to overlap. The inputs are copied
				// before they are stored, so expanding a result entry never changes a caller's
				// interval.
				var actInterval = result.FirstOrDefault(i => i.Overlaps(intervallum));

				if (actInterval == null)
				{
					result.Add(new Interval(intervallum.LowerBoundary, intervallum.LowerBoundaryIncluded,
											intervallum.UpperBoundary, intervallum.UpperBoundaryIncluded));
				}
				else
				{
					actInterval.ExpandRange(intervallum.LowerBoundary, intervallum.LowerBoundaryIncluded);
					actInterval.ExpandRange(intervallum.UpperBoundary, intervallum.UpperBoundaryIncluded);

					var absorbed = result.Where(i => !ReferenceEquals(i, actInterval) && i.Overlaps(actInterval)).ToList();
					foreach (Interval other in absorbed)
					{
						actInterval.Merge(other);
					}
					result.RemoveAll(i => absorbed.Any(a => ReferenceEquals(a, i)));
				}
			}

			if (sort)
			{
				// Sorting by lower boundary is what the complement and merge routines rely on.
				result.Sort((i1, i2) => Comparer<double>.Default.Compare(i1.LowerBoundary, i2.LowerBoundary));
			}

			return result;
		}
		/// <summary>
		/// From all intervals makes the distinct intervals (no more overlapping) and get the complementary intervals of them (?intervals)
		/// </summary>
		public static IEnumerable<Interval> GetComplementaryIntervals(params Interval[] intervals)
		{
			var distinctIntervals = GetDistinctIntervals(intervals, true).ToList();

			for (int i = 0; i < distinctIntervals.Count; i++)
			{
				// The bounds of each gap take the opposite flags of the neighbouring ranges. For
				// example [0; 1] and ]3; 5] give ]-∞; 0[, ]1; 3] and ]5; +∞[. Neighbours whose
				// bounds are equal produce no gap.
				if (i == 0 && distinctIntervals[i].LowerBoundary > double.NegativeInfinity)
				{
					yield return new Interval(double.NegativeInfinity, false, distinctIntervals[i].LowerBoundary,
											  !distinctIntervals[i].LowerBoundaryIncluded);
				}
				else if (i > 0 && distinctIntervals[i].LowerBoundary > distinctIntervals[i - 1].UpperBoundary)
				{
					yield return new Interval(distinctIntervals[i - 1].UpperBoundary,
											  !distinctIntervals[i - 1].UpperBoundaryIncluded,
											  distinctIntervals[i].LowerBoundary,
											  !distinctIntervals[i].LowerBoundaryIncluded);
				}
			}

			if (distinctIntervals.Last().UpperBoundary < double.PositiveInfinity)
			{
				yield return new Interval(distinctIntervals.Last().UpperBoundary, !distinctIntervals.Last().UpperBoundaryIncluded, double.PositiveInfinity, false);
			}
		}

		public static IEnumerable<Interval> CreateIntervals(IEnumerable<double> boundaryValues)
		{
			return CreateIntervals(boundaryValues, true, false);
		}
		/// <summary>
		/// Creates from the boundary values a ordered list of intervals. For example value list [0, 10, 20, 35] will be interpreted as
		/// [0; 10], ]10; 20], ]20; 35], ...
		/// </summary>
		/// <param name="boundaryValues">Values, which will be ordered and the interval boundaries will be determined from them</param>
		/// <param name="intervalsIncludeLowerBoundary">the lower boundary of the interval will be included or not</param>
		/// <param name="intervalsIncludeUpperBoundary">the upper boundary of the interval will be included or not</param>
		public static IEnumerable<Interval> CreateIntervals(IEnumerable<double> boundaryValues, bool intervalsIncludeLowerBoundary,
															bool intervalsIncludeUpperBoundary)
		{
			var intervalLimitValues = boundaryValues.OrderBy(d => d);

			// Values are sorted ascending and n values give n - 1 adjacent ranges. With the
			// default flags [0, 10, 20] gives [0; 10[ and [10; 20[. Equal values give single-value
			// ranges. This is an iterator, so nothing runs until it is enumerated.
			double lastValue = intervalLimitValues.First();

			foreach (double actValue in intervalLimitValues.Skip(1))
			{
				yield return new Interval(lastValue, intervalsIncludeLowerBoundary, actValue, intervalsIncludeUpperBoundary);

				lastValue = actValue;
			}
		}

		public static Interval Merge(params Interval[] intervals)
		{
			if (intervals == null || intervals.Length == 0)
			{
				return null;
			}

			if (intervals.Length == 1)
			{
				// A single argument is returned as the same instance, not a copy.
				return intervals[0];
			}

			var result = GetDistinctIntervals(intervals, true);

			Interval firstInterval = result.First();
			Interval lastInterval = result.Last();

			// The result spans from the lowest to the highest group, filling any gaps between
			// them. For example [0; 1] and [5; 6] give [0; 6].
			Interval newInterval = new Interval(firstInterval.lowerBoundary, firstInterval.includingLower,
												lastInterval.upperBoundary, lastInterval.includingUpper);

			return newInterval;
		}

		public static implicit operator Interval(string value)
		{
			return new Interval(value);
		}
		public static implicit operator Interval(double value)
		{
			return SingleValue(value);
		}

		public static Interval operator +(Interval interval1, Interval interval2)
		{
			// interval1 is copied, so neither operand is changed.
			Interval newInterval = new Interval(interval1.lowerBoundary, interval1.includingLower,
												interval1.upperBoundary, interval1.includingUpper);

			newInterval.ExpandRange(interval2.lowerBoundary, interval2.includingLower);
			newInterval.ExpandRange(interval2.upperBoundary, interval2.includingUpper);

			return newInterval;
		}

		public static bool operator ==(Interval interval1, Interval interval2)
		{
			if (ReferenceEquals(interval1, interval2)) return true;
			if (ReferenceEquals(interval1, null) || ReferenceEquals(interval2, null)) return false;

			return interval1.lowerBoundary == interval2.lowerBoundary &&
				   interval1.upperBoundary == interval2.upperBoundary &&
				   interval1.includingLower == interval2.includingLower &&
				   interval1.includingUpper == interval2.includingUpper;
		}
		public static bool operator !=(Interval interval1, Interval interval2)
		{
			return !(interval1 == interval2);
		}
		
		public override bool Equals(object obj)
		{
			// A non-Interval argument becomes null here and compares unequal.
			return obj as Interval == this;
		}
		public override int GetHashCode()
		{
			return lowerBoundary.GetHashCode() ^ upperBoundary.GetHashCode() ^
				   includingLower.GetHashCode() ^ (includingUpper.GetHashCode() << 1);
		}

		#endregion

		#region Export

		public override string ToString()
		{
			return ToString(CultureInfo.CurrentCulture);
		}
		public string ToString(IFormatProvider formatProvider)
		{
			return ToString(formatProvider, false);
		}
		public string ToString(IFormatProvider formatProvider, bool alwaysShowAsInterval)
		{
			// The shorthand forms ("<=5", ">3", "5") match the forms the string constructor
			// accepts. An infinite lower boundary is checked first.
			if (!alwaysShowAsInterval && double.IsNegativeInfinity(lowerBoundary))
			{
				return "<" + (UpperBoundaryIncluded ? "=" : "") + UpperBoundary.ToString(formatProvider);
			}
			if (!alwaysShowAsInterval && double.IsPositiveInfinity(upperBoundary))
			{
				return ">" + (LowerBoundaryIncluded ? "=" : "") + lowerBoundary.ToString(formatProvider);
			}
			if (!alwaysShowAsInterval && IsSingleValue)
			{
				return lowerBoundary.ToString(formatProvider);
			}

			return (includingLower ? "[" : "]") +
				   lowerBoundary.ToString(formatProvider) + "; " +
				   upperBoundary.ToString(formatProvider) +
				   (includingUpper ? "]" : "[");
		}

		/// <summary>
		/// Returns boundaries in default unit of specified unit type.
		/// </summary>
		/// <param name="unit">Unit identifier.</param>
		/// <param name="digits">Number of digits (round up)</param>
		public string ToString(string unit, int digits)
		{
			return (includingLower ? "[" : "]") + lowerBoundary.Format(unit, digits) + "; " + upperBoundary.Format(unit, digits) + (includingUpper ? "]" : "[");
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These keys must match the names read by the deserializing constructor.
			info.AddValue("lowerBoundary", lowerBoundary);
			info.AddValue("upperBoundary", upperBoundary);
			info.AddValue("includingLower", includingLower);
			info.AddValue("includingUpper", includingUpper);
		}

		#endregion
    }
}
