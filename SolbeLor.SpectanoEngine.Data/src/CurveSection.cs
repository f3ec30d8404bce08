/*
 * Splits a frequency-sorted dielectric curve into up to four consecutive sections (lower moisture,
 * geometry, oil, upper moisture) by looking at the log-log slope between neighbouring points.
 * GetCurveSections builds a CurveDetails, which checks and sorts the curve and links every point
 * to its neighbours with a slope, direction and type. The four private finders then run in a fixed
 * order and share one dictionary, each reading the end frequency of sections found before it. The
 * two static tuning values are shared across all calls: once the three-argument overload sets
 * them, later calls without arguments keep using them.
 */
using SolbeLor.SpectanoEngine.Common.Units;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Data
{
    public class CurveSection
    {
        /// <summary>
        /// Number of decimal digits used when rounding slopes in the geometry end test; the break
        /// threshold is 10^-_digitCount.
        /// </summary>
        private static int _digitCount = 1;
        /// <summary>
        /// Multiplier applied to the previous slope in the geometry end test that is used when the
        /// curve has no inner maximum.
        /// </summary>
        private static double _slopeChangeFactor = 2;

        public double StartX { get => startX; }
        public double EndX { get => endX; }
        public CurvePart.PartType Type { get => type; }

        public Dictionary<double, double> Points { get => points; }

        private double startX;
        private double endX;
        private CurvePart.PartType type;

        /// <summary>
        /// Maps frequency to tangent delta for every point kept in this section; frequencies are
        /// unique because the curve is checked for duplicates first.
        /// </summary>
        private Dictionary<double, double> points = new Dictionary<double, double>();

        private CurveSection(CurvePart.PartType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Sets the shared static tuning values before running the analysis; they stay set for
        /// every later call, including calls to the one-argument overload.
        /// </summary>
        public static Dictionary<CurvePart.PartType, CurveSection> GetCurveSections(FdsCurve curve, int digitCount, double slopeChangeFactor)
        {
            _digitCount = digitCount;
            _slopeChangeFactor = slopeChangeFactor;
            return GetCurveSections(curve);
        }

        /// <summary>
        /// The finder order matters: geometry starts after the lower moisture part, oil starts
        /// after geometry or lower moisture, and the upper moisture part exists only if oil was
        /// found. A section that ends up with zero width is left out of the dictionary.
        /// </summary>
        public static Dictionary<CurvePart.PartType, CurveSection> GetCurveSections(FdsCurve curve)
        {
            Dictionary<CurvePart.PartType, CurveSection> sections = new Dictionary<CurvePart.PartType, CurveSection>();

            CurveDetails details = new CurveDetails(curve);

            findMoistureLowerPart(ref sections, details);
            findGeometryPart(ref sections, details);
            findOilPart(ref sections, details);
            findMoistureUpperPart(ref sections, details);

            return sections;
        }

        /// <summary>
        /// Sorts the curve in place as a side effect. It needs more than five points and a
        /// frequency span wider than two decades; for example 1 mHz to 1 kHz spans six decades and
        /// passes, 1 Hz to 50 Hz does not.
        /// </summary>
        public static bool IsCurveSectionCalculationPossible(FdsCurve curve)
        {
            /* rule 1 */
            curve.SortByFrequency();
            return
                /* rule 2 */
                curve.Count > 5 &&
                /* rule 3 */
                (curve.Count <= 2 || Math.Log10(curve[curve.Count - 1].Frequency) - Math.Log10(curve[0].Frequency) > 2);
        }

        /// <summary>
        /// Always starts at the first curve point and stops at the first point where the curve
        /// bends beyond a reference slope, or at the first inner maximum when the curve has a
        /// dominant peak.
        /// </summary>
        private static void findMoistureLowerPart(ref Dictionary<CurvePart.PartType, CurveSection> sections, CurveDetails details)
        {
            CurveSection moistureLower = new CurveSection(CurvePart.PartType.MoistureLower);
            moistureLower.startX = details.StartPoint.X;

            // Takes the slope-based branch when there is no inner maximum, or when the absolute
            // natural log of the first maximum's Y exceeds the difference between the absolute
            // logs of LowestPoint's and HighestPoint's Y.
            if (details.Maximums.Length == 0 || (details.Maximums.Length != 0 && Math.Abs(Math.Log(details.Maximums[0].Y)) > Math.Abs(Math.Log(details.LowestPoint.Y)) - Math.Abs(Math.Log(details.HighestPoint.Y))))
            {

                /* Find a descending part that is equal or more steep then
                 * the slope towards the end point
                 */
                double relevantPartEndSlope;
                // The earliest descending turning point strictly inside the curve; the average
                // slope from the start up to it becomes the reference steepness.
                CurvePoint relevantPartEnd =
                    details.GetPoints(moistureLower.StartX, details.EndPoint.X, false, CurvePointType.TurningPoint)
                    .Where(v => v.DirectionToNext == CurvePointDirection.Descending)
                    .OrderBy(v => v.X)
                    .FirstOrDefault();
                if (relevantPartEnd != null)
                {
                    relevantPartEndSlope = details.GetAverageSlope(details.StartPoint, relevantPartEnd);

                    // Points are copied one by one, so the point where the walk stops is the last
                    // point in the section; if it never stops, endX keeps its default of 0.
                    foreach (CurvePoint point in details.Points)
                    {
                        moistureLower.points.Add(point.X, point.Y);
                        if (point.Position == CurvePointPosition.Curve &&
                            point.SlopeToNext < relevantPartEndSlope)
                        {
                            moistureLower.endX = point.X;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a descending turning point the section covers only the first two
                    // points, both included.
                    moistureLower.endX = details.StartPoint.NextPoint.X;
                    moistureLower.points = details.GetPoints(moistureLower.StartX, moistureLower.EndX, true);
                }
            }
            else
            {
                // A dominant peak exists, so the section runs from the start up to and including
                // the first inner maximum.
                foreach (CurvePoint point in details.Points)
                {
                    moistureLower.points.Add(point.X, point.Y);
                    if (details.Maximums.Length != 0 && point.Position == CurvePointPosition.Curve && point.Type == CurvePointType.Maximum)
                    {
                        moistureLower.endX = point.X;
                        break;
                    }
                }
            }

            // A zero-width section is not stored, and the later finders then start from the curve
            // start instead.
            if (moistureLower.StartX != moistureLower.EndX)
            {
                sections.Add(moistureLower.Type, moistureLower);
            }
        }

        /// <summary>
        /// Starts at the curve start and reuses the lower moisture points, then extends point by
        /// point past the lower moisture end until the slope stops changing enough.
        /// </summary>
        private static void findGeometryPart(ref Dictionary<CurvePart.PartType, CurveSection> sections, CurveDetails details)
        {
            CurveSection geometry = new CurveSection(CurvePart.PartType.Geometry);
            geometry.startX = details.StartPoint.X;

            // Only points strictly above this frequency are examined, so the lower moisture end
            // point is not added twice.
            double startFrequency = details.StartPoint.X;

            if (sections.ContainsKey(CurvePart.PartType.MoistureLower))
            {
                geometry.points = details.GetPoints(sections[CurvePart.PartType.MoistureLower]);
                startFrequency = sections[CurvePart.PartType.MoistureLower].EndX;
            }


            foreach (CurvePoint curvePoint in details.Points)
            {
                if (curvePoint.X > startFrequency && curvePoint.Position != CurvePointPosition.Start)
                {
                    // Reaching the last point means no break happened, so the section runs to the
                    // end of the curve.
                    if (curvePoint.Position == CurvePointPosition.End)
                    {
                        geometry.endX = curvePoint.X;
                    }
                    else
                    {
                        // Rule used only without inner maxima. Example with factor 2 and one
                        // digit: previous slope -0.3 gives -0.6; a current slope of -0.7 satisfies
                        // -0.6 >= -0.7 and ends the section, while -0.5 does not.
                        if (details.Maximums.Length == 0 && Math.Round(_slopeChangeFactor * curvePoint.PreviousPoint.SlopeToNext, _digitCount) >= Math.Round(curvePoint.SlopeToNext, _digitCount))
                        {
                            geometry.endX = curvePoint.PreviousPoint.X;
                            break;
                        }
                        else if (Math.Round(Math.Round(curvePoint.PreviousPoint.SlopeToNext, _digitCount) - Math.Round(curvePoint.SlopeToNext, _digitCount), _digitCount + 1) < double.Parse("1E-" + _digitCount.ToString()))
                        {
                            /* this shifts the precision by 1 so 1E-4 becomes 1E-5. */
                            /* for some reason a 4 cannot be reached in general eventhough two values ARE equal (tested with a debugger) */
                            /* the second round is for better understanding the result, 0.000009999999999999999 compared to 0.00001 */

                            geometry.endX = curvePoint.PreviousPoint.X;
                            break;
                        }
                    }
                    // Reached only when no break happened, so the point that triggers the end is
                    // never added.
                    geometry.points.Add(curvePoint.X, curvePoint.Y);
                }
            }

            if (geometry.StartX != geometry.EndX)
            {
                sections.Add(geometry.Type, geometry);
            }
        }

        /// <summary>
        /// Covers whatever lies after the oil section up to the last curve point, both ends
        /// included; without an oil section nothing is added.
        /// </summary>
        private static void findMoistureUpperPart(ref Dictionary<CurvePart.PartType, CurveSection> sections, CurveDetails details)
        {
            if (!sections.ContainsKey(CurvePart.PartType.Oil))
            {
                return;
            }

            CurveSection moistureUpper = new CurveSection(CurvePart.PartType.MoistureUpper);
            moistureUpper.startX = sections[CurvePart.PartType.Oil].EndX;
            moistureUpper.endX = details.EndPoint.X;
            moistureUpper.points = details.GetPoints(moistureUpper);

            if (moistureUpper.StartX != moistureUpper.EndX)
            {
                sections.Add(moistureUpper.Type, moistureUpper);
            }
        }

        /// <summary>
        /// Starts where the previous section ended and walks forward until the curve, after a
        /// descending step, flattens beyond a target slope or reaches a minimum.
        /// </summary>
        private static void findOilPart(ref Dictionary<CurvePart.PartType, CurveSection> sections, CurveDetails details)
        {
            CurveSection oil = new CurveSection(CurvePart.PartType.Oil);

            if (sections.ContainsKey(CurvePart.PartType.Geometry))
            {
                oil.startX = sections[CurvePart.PartType.Geometry].EndX;
            }
            else if (sections.ContainsKey(CurvePart.PartType.MoistureLower))
            {
                oil.startX = sections[CurvePart.PartType.MoistureLower].EndX;
            }
            else
            {
                oil.startX = details.StartPoint.X;
            }

            double slopeToTarget = 0;

            /* find a minimum in the curve that suggests a transition to the upper moisture transition */
            CurvePoint[] screenedMinimums = details.Minimums.Where(v => Math.Abs(Math.Log(v.Y)) > Math.Abs(Math.Log(details.LowestPoint.Y)) - Math.Abs(Math.Log(details.HighestPoint.Y)) && v.X > oil.StartX).ToArray();
            CurvePoint relevantPartEnd = screenedMinimums.OrderBy(v => v.Y).FirstOrDefault();
            CurvePoint[] turnings;
            if (relevantPartEnd != null)
            {
                slopeToTarget = details.GetAverageSlope(oil.StartX, relevantPartEnd);
                turnings = details.GetPoints(oil.StartX, relevantPartEnd.X, false, CurvePointType.TurningPoint);
            }
            else
            {
                // When no minimum qualifies the target is the last point; that point's slope to
                // next stays NaN, so the average includes NaN and only a minimum can end the walk
                // below.
                slopeToTarget = details.GetAverageSlope(oil.startX, details.EndPoint);
                turnings = details.GetPoints(oil.StartX, details.EndPoint.X, false, CurvePointType.TurningPoint);
            }

            // The oil section may not end before the last turning point in the target range, which
            // keeps it from stopping inside a bend that still belongs to the transition.
            CurvePoint lastSignificantPoint = null;
            if (turnings.Length > 0)
            {
                lastSignificantPoint = turnings[turnings.Length - 1];
            }

            foreach (CurvePoint curvePoint in details.Points)
            {
                // The start point is included here, unlike the geometry walk, so the shared
                // boundary point appears in both sections.
                if (curvePoint.X >= oil.startX)
                {
                    if (curvePoint.Position == CurvePointPosition.End)
                    {
                        // Reaching the last point ends the oil part one point before it, leaving
                        // the final point for the upper moisture part.
                        oil.endX = curvePoint.PreviousPoint.X;
                        break;
                    }
                    else
                    {
                        oil.points.Add(curvePoint.X, curvePoint.Y);
                        if (curvePoint.Position == CurvePointPosition.Curve &&
                            curvePoint.PreviousPoint.DirectionToNext == CurvePointDirection.Descending)
                        {
                            if ((lastSignificantPoint != null && lastSignificantPoint.X < curvePoint.X) ||
                                lastSignificantPoint == null)
                            {
                                // A slope above the target means the curve has become flatter than
                                // the average descent towards the target, or turned upwards.
                                if (curvePoint.SlopeToNext > slopeToTarget ||
                                        curvePoint.Type == CurvePointType.Minimum)
                                {
                                    oil.endX = curvePoint.X;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Stored only with positive width, which also rejects an endX left at its default of 0
            // when the loop never breaks.
            if (oil.StartX < oil.EndX)
            {
                sections.Add(oil.Type, oil);
            }
        }

        public override string ToString()
        {
            // Formats both boundaries in hertz with one decimal place, for example a type name
            // followed by the start and end frequencies in parentheses.
            return Type.ToString() + " (" + ValueWithUnit.Format(StartX, "Hz", 1) + " - " + ValueWithUnit.Format(EndX, "Hz", 1) + ")";
        }

        /// <summary>
        /// One curve point linked to both neighbours; slope and direction describe the step towards
        /// the next point and stay NaN and NotApplicable on the last point.
        /// </summary>
        private class CurvePoint
        {
            private double slopeToNext = double.NaN;
            private CurvePointDirection directionToNext = CurvePointDirection.NotApplicable;
            private double x;
            private double y;
            private CurvePointType type;
            private CurvePoint previousPoint;
            private CurvePoint nextPoint;
            private CurvePointPosition position;

            public CurvePoint(double x, double y, CurvePointType type, CurvePointPosition position)
            {
                this.x = x;
                this.y = y;
                this.type = type;
                this.position = position;
            }

            public void SetPreviousPoint(CurvePoint point)
            {
                this.previousPoint = point;
            }

            /// <summary>
            /// Slope is computed in log-log space. Example: from (1 Hz, 0.01) to (10 Hz, 0.001)
            /// gives (-3 - -2) / (1 - 0) = -1, so the direction is Descending.
            /// </summary>
            public void SetNextPoint(CurvePoint point)
            {
                this.nextPoint = point;
                this.slopeToNext = ((Math.Log10(point.Y) - Math.Log10(Y)) / (Math.Log10(point.X) - Math.Log10(X)));
                if (slopeToNext > 0)
                {
                    this.directionToNext = CurvePointDirection.Ascending;
                }
                else if (slopeToNext < 0)
                {
                    this.directionToNext = CurvePointDirection.Descending;
                }
                else
                {
                    this.directionToNext = CurvePointDirection.Constant;
                }
            }

            public double X { get => x; }
            public double Y { get => y; }
            public CurvePointType Type { get => type; }
            public double SlopeToNext { get => slopeToNext; }
            public CurvePoint PreviousPoint { get => previousPoint; }
            public CurvePoint NextPoint { get => nextPoint; }
            public CurvePointDirection DirectionToNext { get => directionToNext; }
            public CurvePointPosition Position { get => position; }

            /// <summary>
            /// Only used to promote a normal point to a turning point after all slopes are known.
            /// </summary>
            public void SetType(CurvePointType curvePointType)
            {
                this.type = curvePointType;
            }
        }

        /// <summary>
        /// Builds the linked point list from a curve and answers range and slope queries for the
        /// section finders. The slope cache is filled lazily and is never cleared, so one instance
        /// serves one analysis.
        /// </summary>
        private class CurveDetails
        {
            private FdsCurve curve;
            private List<CurvePoint> points = new List<CurvePoint>();
            private Dictionary<string, double> slopes = new Dictionary<string, double>();

            public CurveDetails(FdsCurve curve)
            {
                this.curve = curve;
                findImportantPoints();

                points.OrderBy(v => v.Y);
            }

            /// <summary>
            /// Rounds frequencies to 14 digits before comparing, so values that differ only beyond
            /// that precision count as duplicates and raise an exception.
            /// </summary>
            private void checkCurve(FdsCurve curve)
            {
                double[] frequencies = new double[curve.Count];
                for (int i = 0; i < curve.Count; i++)
                {
                    double frequency = Math.Round(curve[i].Frequency, 14);
                    if (frequencies.Contains(frequency))
                    {
                        throw new InvalidOperationException("This curve contains multiple values for one frequency!?");
                    }
                    frequencies[i] = frequency;
                }
            }

            /// <summary>
            /// Checks for duplicates and sorts the curve in place, then creates the points in
            /// frequency order. The first point reads index 1, so at least two curve points are
            /// needed.
            /// </summary>
            private void findImportantPoints()
            {
                checkCurve(curve);
                curve.SortByFrequency();

                bool ascending;
                bool isFirstTurningPoint;

                for (int i = 0; i < curve.Count; i++)
                {
                    CurvePointType type = CurvePointType.NormalPoint;
                    CurvePointPosition position = CurvePointPosition.Curve;

                    if (i == 0)
                    {
                        position = CurvePointPosition.Start;
                        // The start and end points are typed by comparing with their single
                        // neighbour; equal values leave them as normal points.
                        if (curve[i + 1].TangentDelta > curve[i].TangentDelta)
                        {
                            type = CurvePointType.Minimum;
                        }
                        else if (curve[i + 1].TangentDelta < curve[i].TangentDelta)
                        {
                            type = CurvePointType.Maximum;
                        }
                    }
                    else if (i == curve.Count - 1)
                    {
                        position = CurvePointPosition.End;
                        if (curve[i - 1].TangentDelta > curve[i].TangentDelta)
                        {
                            type = CurvePointType.Minimum;
                        }
                        else if (curve[i - 1].TangentDelta < curve[i].TangentDelta)
                        {
                            type = CurvePointType.Maximum;
                        }
                    }
                    else if (curve[i - 1].TangentDelta > curve[i].TangentDelta && curve[i + 1].TangentDelta > curve[i].TangentDelta)
                    {
                        type = CurvePointType.Minimum;
                    }
                    else if (curve[i - 1].TangentDelta < curve[i].TangentDelta && curve[i + 1].TangentDelta < curve[i].TangentDelta)
                    {
                        type = CurvePointType.Maximum;
                    }

                    points.Add(new CurvePoint(curve[i].Frequency, curve[i].TangentDelta, type, position));
                    if (position != CurvePointPosition.Start)
                    {
                        // Linking after adding lets the previous point compute its slope towards
                        // the new one.
                        points[points.Count - 2].SetNextPoint(points[points.Count - 1]);
                        points[points.Count - 1].SetPreviousPoint(points[points.Count - 2]);
                    }
                }

                // Second pass: finds inflection points among normal points whose direction matches
                // the previous step. With ascending false it looks for a local minimum of slope,
                // with ascending true for a local maximum, and each hit flips the flag so the two
                // kinds alternate.
                ascending = false;
                isFirstTurningPoint = true;

                foreach (CurvePoint point in points)
                {
                    Trace.WriteLine("[" + point.Position.ToString() + "] " + point.Type.ToString() + " " + ValueWithUnit.Format(point.X, "Hz", 3) + "/" + Math.Round(point.Y, 5).ToString() + ": " + point.DirectionToNext.ToString() + " " + point.SlopeToNext.ToString());

                    if (point.Type == CurvePointType.NormalPoint && point.PreviousPoint != null && point.PreviousPoint.DirectionToNext == point.DirectionToNext)
                    {
                        // The first turning point may be of either kind; its own direction then
                        // sets which kind is looked for next.
                        if (((!ascending || isFirstTurningPoint && point.DirectionToNext == CurvePointDirection.Descending) &&
                                (point.PreviousPoint.SlopeToNext > point.SlopeToNext && point.SlopeToNext < point.NextPoint.SlopeToNext)) ||
                            ((ascending || isFirstTurningPoint && point.DirectionToNext == CurvePointDirection.Ascending) &&
                                (point.PreviousPoint.SlopeToNext < point.SlopeToNext && point.SlopeToNext > point.NextPoint.SlopeToNext)))
                        {
                            point.SetType(CurvePointType.TurningPoint);
                            if (isFirstTurningPoint)
                            {
                                ascending = point.DirectionToNext == CurvePointDirection.Ascending;
                            }
                            else
                            {
                                ascending = !ascending;
                            }
                            isFirstTurningPoint = false;
                        }
                    }
                }

                foreach (CurvePoint point in points)
                {
                    Trace.WriteLine("[" + point.Position.ToString() + "] " + point.Type.ToString() + " " + ValueWithUnit.Format(point.X, "Hz", 3) + "/" + Math.Round(point.Y, 5).ToString() + ": " + point.DirectionToNext.ToString() + " " + point.SlopeToNext.ToString());
                }
            }

            /// <summary>
            /// Returns a new array on each call, so callers can't change the internal list.
            /// </summary>
            public CurvePoint[] Points { get => points.ToArray(); }
            /// <summary>
            /// These three filters skip the start and end points even if they were typed as minimum
            /// or maximum.
            /// </summary>
            public CurvePoint[] Minimums { get => points.Where(p => p.Type == CurvePointType.Minimum && p.Position == CurvePointPosition.Curve).ToArray(); }
            public CurvePoint[] Maximums { get => points.Where(p => p.Type == CurvePointType.Maximum && p.Position == CurvePointPosition.Curve).ToArray(); }
            public CurvePoint[] TurningPoints { get => points.Where(p => p.Type == CurvePointType.TurningPoint && p.Position == CurvePointPosition.Curve).ToArray(); }

            /// <summary>
            /// Uses index 0 directly when it holds the start point and falls back to a search
            /// otherwise; Single throws if there is not exactly one start point.
            /// </summary>
            public CurvePoint StartPoint { get => points[0].Position == CurvePointPosition.Start ? points[0] : points.Single(p => p.Position == CurvePointPosition.Start); }
            public CurvePoint EndPoint
            {
                get
                {
                    CurvePoint result;
                    result = points[points.Count - 1].Position == CurvePointPosition.End ? points[points.Count - 1] : points.Single(p => p.Position == CurvePointPosition.End);
                    return result;
                }
            }
            public CurvePoint LowestPoint { get => points.Last(); }
            public CurvePoint HighestPoint { get => points.First(); }
            public FdsCurve Curve { get => curve; }

            public Dictionary<double, double> GetPoints(double startX, double endX, bool includeStartAndEndPoint)
            {
                return GetPoints(startX, endX, includeStartAndEndPoint, CurvePointType.NotApplicable).ToDictionary(point => point.X, point => point.Y);
            }


            /// <summary>
            /// The type NotApplicable matches every point. With includeStartAndEndPoint false both
            /// bounds are excluded, with true both are included.
            /// </summary>
            public CurvePoint[] GetPoints(double startX, double endX, bool includeStartAndEndPoint, CurvePointType type)
            {
                return points
                    .FindAll(point => includeStartAndEndPoint
                        ? ((type == CurvePointType.NotApplicable || point.Type == type) && point.X >= startX && point.X <= endX)
                        : ((type == CurvePointType.NotApplicable || point.Type == type) && point.X > startX && point.X < endX))
                    .ToArray();
            }
            public double GetAverageSlope(double startX, double endX)
            {
                // Results are cached under the concatenated text of both bounds, so repeated
                // queries for the same range are not recomputed.
                string key = startX.ToString() + endX.ToString();
                if (!slopes.ContainsKey(key))
                {
                    double result = 0;
                    int count = 0;

                    // Averages the slope to next of every point from startX to endX, both
                    // included; points are in frequency order, so the loop stops at the first
                    // point past endX.
                    foreach (CurvePoint point in points)
                    {
                        if (point.X >= startX)
                        {
                            if (point.X > endX)
                            {
                                break;
                            }
                            count++;
                            result += point.SlopeToNext;
                        }
                    }

                    // An empty range gives 0/0, which is NaN, and that NaN is cached like any
                    // other result.
                    result = result / count;
                    slopes.Add(key, result);
                }

                return slopes[key];
            }

            public double GetAverageSlope(CurvePoint startPoint, CurvePoint endPoint)
            {
                return GetAverageSlope(startPoint.X, endPoint.X);
            }

            public double GetAverageSlope(double startX, CurvePoint endPoint)
            {
                return GetAverageSlope(startX, endPoint.X);
            }

            /// <summary>
            /// Both section boundaries are included, so neighbouring sections share their boundary
            /// point.
            /// </summary>
            public Dictionary<double, double> GetPoints(CurveSection curveSection)
            {
                return GetPoints(curveSection.StartX, curveSection.EndX, true);
            }
        }

        private enum CurvePointDirection
        {
            Ascending,
            Descending,
            Constant,
            NotApplicable
        }

        private enum CurvePointType
        {
            NormalPoint,
            Maximum,
            Minimum,
            TurningPoint,
            NotApplicable
        }

        private enum CurvePointPosition
        {
            Start,
            End,
            Curve
        }
    }
}
