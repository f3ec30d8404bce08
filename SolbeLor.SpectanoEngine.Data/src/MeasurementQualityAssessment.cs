using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Caches the curve parts and completeness grade of one measurement and recomputes them only
    /// when the measurement's data checksum changes. The cache fields are written by the data
    /// contract, so a deserialized instance can skip recomputation while its stored checksum still
    /// matches.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MeasurementQualityAssessment
    {
        [DataMember(Name = "Measurement", Order = 1)]
        private Measurement measurement;
        [DataMember(Name = "CurveParts", Order = 2)]
        private CurvePart[] curveParts;
        [DataMember(Name = "Completeness", Order = 3)]
        private Completeness completeness;
        [DataMember(Name = "Checksum", Order = 4)]
        private string checksum;
        /// <summary>
        /// The measurement must not be null, because Update reads its CurveData without a check.
        /// </summary>
        public MeasurementQualityAssessment(Measurement measurement)
        {
            this.measurement = measurement;
            Update();
        }
        /// <summary>
        /// Returns null for NotRelevant without refreshing the cache. SingleOrDefault throws if two
        /// parts share the requested type.
        /// </summary>
        public CurvePart this[CurvePart.PartType type]
        {
            get
            {
                if (type == CurvePart.PartType.NotRelevant)
                    return null;
                Update();
                if (curveParts == null)
                    return null;
                return curveParts.Where(p => p.Type == type).SingleOrDefault();
            }
        }
        /// <summary>
        /// Parts must be rebuilt before the completeness, since the completeness is derived from
        /// curveParts. The checksum is stored last, so if either step throws, the next call
        /// retries. When curve data is absent, the stored checksum is left as it was.
        /// </summary>
        public void Update()
        {
            if (measurement.CurveData == null)
            {
                curveParts = null;
                completeness = Completeness.Unknown;
            }
            else if (UpdateRequired)
            {
                curveParts = CurvePart.GetParts(measurement, true);
                completeness = CalculateCompleteness();
                checksum = CurrentChecksum;
            }
        }
        /// <summary>
        /// False when the measurement is null. Only the FDS checksum and the PDC point count are
        /// compared, so PDC values that change while the count stays the same do not trigger a
        /// recompute.
        /// </summary>
        public bool UpdateRequired
        {
            get { return measurement != null && measurement.CurveData != null && (curveParts == null || CurrentChecksum != checksum); }
        }
        /// <summary>
        /// Returns the quality level of the specified measurement.
        /// </summary>
        public Completeness DataQuality
        {
            // Any exception thrown while refreshing is swallowed and reported as Unknown.
            get
            {
                try
                {
                    Update();
                    return completeness;
                }
                catch { return Completeness.Unknown; }
            }
        }
        public Measurement Measurement { get { return measurement; } }
        private string CurrentChecksum
        {
            get
            {
                if (measurement == null)
                    return null;
                // The parts are joined as plain text, for example FDS checksum "A1" and 40 PDC
                // points give "A140".
                if (measurement.HasFdsData && measurement.HasPdcData)
                    return measurement.CurveData.DataChecksum + measurement.PolData.Count.ToString();
                if (measurement.HasFdsData)
                    return measurement.CurveData.DataChecksum;
                if (measurement.HasPdcData)
                    return measurement.PolData.Count.ToString();
                return null;
            }
        }
        /// <summary>
        /// Indicates the completeness of the specified measurement curve.
        /// </summary>
        public enum Completeness
        {
            /// <summary>Not assessed yet.</summary>
            Undefined = -1,
            Unknown = 0,
            PossibleError = 1,
            Insufficient = 2,
            Uncertain = 3,
            Sufficient = 4,
            Perfect = 5
        }
        /// <summary>
        /// Фундаментальная функция подсчета завершенности кривой измерения.
        /// (Fundamental function for testing the measurement curve completeness.)
        /// </summary>
        private Completeness CalculateCompleteness()
        {
            if (measurement == null || measurement.CurveData == null)
                return Completeness.Unknown;
            // Если присутствуют данные о токах поляризации/деполяризации,
            // то более надежным будет следующий подсчет точки перегиба:
            // (Whether polarization/depolarization current is available the following
            // calculation method is the most reliable:)
            if (measurement.HasPdcData && measurement.PolData.EndTime >= 1000)
            {
                Completeness fdsCurveCompleteness = GetFdsCurveCompleteness();
                // A PossibleError from the FDS check overrides any PDC result.
                if (fdsCurveCompleteness == Completeness.PossibleError)
                    return fdsCurveCompleteness;

                // An end time of 1800 gives a middle time of 900.
                double endTime = measurement.PolData.EndTime;
                // В данном случае точка перегиба принимается примерно на середине кривой
                // (in the middle of the curve)
                double middleTime = Math.Round(endTime / 2);
                PdcCurve curve = measurement.PolData.GetSmoothedCurve(100, 20, 3);
                // A flat current between the middle and the end gives Perfect, even when the FDS
                // grade alone would be lower.
                if (SimpleMath.IsBetween(curve[middleTime] / curve[endTime], 0.8, 1.2))
                    return Completeness.Perfect;
                // Если отношение значений поляризационного тока (Ip - current in polarization os PDC test)
                // в этих двух точках (в точке перегиба и в конце измерения) не
                // соответствует данному диапазону ... (if the ratio of the current values in these
                // two points (in the inflection and in the end of measurement) is outside the range)
                else return (Completeness)Math.Min((int)Completeness.Sufficient, (int)fdsCurveCompleteness);
            }
            else return GetFdsCurveCompleteness();
        }
        /// <summary>
        /// Requires at least 5 points and no irregular parts. The final grade depends on how many
        /// virtual points the oil, geometry and moisture parts hold.
        /// </summary>
        private Completeness GetFdsCurveCompleteness()
        {
            if (measurement == null || curveParts == null || curveParts.Length == 0)
                return Completeness.Unknown;
            FdsCurve corcCurve = measurement.CurveData;
            if (corcCurve.Count < 5)
                return Completeness.Insufficient;
            // Если количество отриц. tanδ-значений резко увеличивается,
            // возможно, что измерение является ошибочным
            if ((double)corcCurve.Where(cv => cv.TangentDelta <= 0).Count() / corcCurve.Count > 0.1)
                return Completeness.PossibleError;
            // Если есть небольшие кусочки кривых, то измерение является ошибочным
            else if (curveParts.Any(p => p.Type == CurvePart.PartType.NotRelevant || p.Points.Count < 3 && p != curveParts.Last()))
                return Completeness.PossibleError;

            // SingleOrDefault throws on duplicate part types. DataQuality turns that exception
            // into Unknown.
            CurvePart moistureUpper = curveParts.SingleOrDefault(p => p.Type == CurvePart.PartType.MoistureUpper);
            CurvePart moistureLower = curveParts.SingleOrDefault(p => p.Type == CurvePart.PartType.MoistureLower);
            CurvePart oil = curveParts.SingleOrDefault(p => p.Type == CurvePart.PartType.Oil);
            CurvePart geometry = curveParts.SingleOrDefault(p => p.Type == CurvePart.PartType.Geometry);
            // Oil and geometry each need more than 3 virtual points before any grade above
            // Insufficient is possible.
            if (oil != null && geometry != null && oil.VirtualPointsCount > 3 && geometry.VirtualPointsCount > 3)
            {
                if (moistureLower != null && moistureLower.VirtualPointsCount > 5 && moistureLower.Points.Count >= 2)
                    return Completeness.Perfect;
                else if (moistureLower != null && moistureLower.VirtualPointsCount > 3 && moistureLower.Points.Count >= 2)
                    return Completeness.Sufficient;
                else if (moistureUpper != null && moistureUpper.VirtualPointsCount > 2)
                    return Completeness.Uncertain;
            }
            return Completeness.Insufficient;
        }
        /// <summary>
        /// Each comparison refreshes both operands through DataQuality. A null operand throws.
        /// </summary>
        public static bool operator <(MeasurementQualityAssessment c1, MeasurementQualityAssessment c2)
        {
            return c1.DataQuality < c2.DataQuality;
        }
        public static bool operator >(MeasurementQualityAssessment c1, MeasurementQualityAssessment c2)
        {
            return c1.DataQuality > c2.DataQuality;
        }
    }
    public static class MeasurementQualityAssessmentExt
    {
        /// <summary>
        /// Throws on an empty sequence.
        /// </summary>
        public static MeasurementQualityAssessment.Completeness GetMinCompleteness(this IEnumerable<Measurement> measurements)
        {
            return (MeasurementQualityAssessment.Completeness)measurements.Select(m => (int)m.MeasurementQuality.DataQuality).Min();
        }
        public static MeasurementQualityAssessment.Completeness GetMaxCompleteness(this IEnumerable<Measurement> measurements)
        {
            return (MeasurementQualityAssessment.Completeness)measurements.Select(m => (int)m.MeasurementQuality.DataQuality).Max();
        }
        /// <summary>
        /// A null sequence, an empty sequence or any exception gives null. OrderBy is stable, so
        /// among equal grades the first measurement is chosen.
        /// </summary>
        public static MeasurementQualityAssessment GetLowestQuality(this IEnumerable<Measurement> measurements)
        {
            try
            {
                if (measurements == null)
                    return null;
                var comp = measurements.OrderBy(m => m.MeasurementQuality.DataQuality).FirstOrDefault();
                return comp == null ? null : comp.MeasurementQuality;
            }
            catch { return null; }
        }
        /// <summary>
        /// Among equal grades the last measurement is chosen.
        /// </summary>
        public static MeasurementQualityAssessment GetHighestQuality(this IEnumerable<Measurement> measurements)
        {
            try
            {
                if (measurements == null)
                    return null;
                var comp = measurements.OrderBy(m => m.MeasurementQuality.DataQuality).LastOrDefault();
                return comp == null ? null : comp.MeasurementQuality;
            }
            catch { return null; }
        }
        /// <summary>
        /// Определяет минимальную завершенность кривой.
        /// (Detects the minimum completeness of the curve.)
        /// </summary>
        public static MeasurementQualityAssessment.Completeness Min(this IEnumerable<MeasurementQualityAssessment.Completeness> completeness)
        {
            // Throws on an empty sequence.
            return (MeasurementQualityAssessment.Completeness)completeness.Min(c => (int)c);
        }
        /// <summary>
        /// Определяет минимальную завершенность кривой.
        /// (Detects the minimum completeness of the curve.)
        /// </summary>
        public static MeasurementQualityAssessment.Completeness Min(params MeasurementQualityAssessment.Completeness[] completeness)
        {
            // Throws when called with no arguments.
            return (MeasurementQualityAssessment.Completeness)completeness.Min(c => (int)c);
        }
        /// <summary>
        /// Определяет максимальную завершенность кривой.
        /// (Detects the maximum completeness of the curve.)
        /// </summary>
        public static MeasurementQualityAssessment.Completeness Max(this IEnumerable<MeasurementQualityAssessment.Completeness> completeness)
        {
            return (MeasurementQualityAssessment.Completeness)completeness.Max(c => (int)c);
        }
        /// <summary>
        /// Определяет максимальную завершенность кривой.
        /// (Detects the maximum completeness of the curve.)
        /// </summary>
        public static MeasurementQualityAssessment.Completeness Max(params MeasurementQualityAssessment.Completeness[] completeness)
        {
            return (MeasurementQualityAssessment.Completeness)completeness.Max(c => (int)c);
        }
        /// <summary>
        /// Гарантирует, что результат не будет ниже значения, указанного в параметре.
        /// (Ensures that result won't be lower than parameter value.)
        /// </summary>
        public static MeasurementQualityAssessment.Completeness NotLowerThan(this MeasurementQualityAssessment.Completeness quality,
            MeasurementQualityAssessment.Completeness minQuality)
        {
            // For example, Insufficient.NotLowerThan(Uncertain) gives Uncertain.
            return Max(minQuality, quality);
        }
        /// <summary>
        /// Возвращает минимальное значение из списка заданных значений.
        /// (Returns the min value from the specified collection.)
        /// </summary>
        public static MeasurementQualityAssessment Min(this IEnumerable<MeasurementQualityAssessment> qualityAssessments)
        {
            // Returns null for an empty sequence. A null element throws.
            return qualityAssessments.OrderBy(q => (int)q.DataQuality).FirstOrDefault();
        }
        /// <summary>
        /// Возвращает максимальное значение из списка заданных значений.
        /// (Returns the max value from the specified collection.)
        /// </summary>
        public static MeasurementQualityAssessment Max(this IEnumerable<MeasurementQualityAssessment> qualityAssessments)
        {
            return qualityAssessments.OrderBy(q => (int)q.DataQuality).LastOrDefault();
        }
    }
}
