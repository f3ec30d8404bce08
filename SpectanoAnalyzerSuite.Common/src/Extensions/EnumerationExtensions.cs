using System.Linq;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SolbeLor.Tools.CommonGUI.Enumerations;
using SolbeLor.Tools.CommonGUI.Styling;
using static SolbeLor.SpectanoEngine.Data.ConversionSettings;
using SolbeLor.MaterialAnalyzer.MidLayer.Enumerations;
using Convert = System.Convert;
using DeviceStatus = SpectanoAnalyzerSuite.Common.Enumerations.DeviceStatus;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace SpectanoAnalyzerSuite.Common.Extensions
{
    /// <summary>
    /// Extension helpers that map engine and device enumerations onto the suite's own enumerations
    /// and derive chart settings (axis units, series, point styles) from a result view.
    /// </summary>
    public static class EnumerationExtensions
    {
        /// <summary>
        ///     Converts DeviceStatus Enum of MaterialAnalyzerDataInterface to the Enums of main program
        /// </summary>
        /// <param name="status">Status o equal in MaterialAnalyzerDataInterface</param>
        /// <returns></returns>
        public static DeviceStatus Convert(this SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus status)
        {
            switch (status)
            {
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.Offline:
                    return DeviceStatus.Offline;
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.Online:
                    return DeviceStatus.Online;
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.AbortingMeasurement:
                    return DeviceStatus.AbortingMeasurement;
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.Busy:
                    return DeviceStatus.Busy;
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.DataAvailable:
                    return DeviceStatus.DataAvailable;
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.NewDataAvailable:
                    return DeviceStatus.NewDataAvailable;
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.Error:
                    return DeviceStatus.Error;
                case SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.MeasurementRunning:
                    return DeviceStatus.MeasurementRunning;
                // Any device state not listed here, including values added later on the device
                // side, is reported as Error rather than passed through.
                default:
                    return DeviceStatus.Error;
            }
        }

        /// <summary>
        /// True only while the device is measuring, busy or aborting; Error, Offline and the data
        /// states all count as inactive.
        /// </summary>
        public static bool IsActive(this SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus status)
        {
            return status == SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.MeasurementRunning ||
                   status == SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.Busy ||
                   status == SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.AbortingMeasurement;
        }

        public static bool HasData(this SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus status)
        {
            return status == SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.NewDataAvailable ||
                   status == SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus.DataAvailable;
        }

        /// <summary>
        /// Converts the Enumeration between Engine and GUI
        /// </summary>
        /// <param name="conversionPeriod">Enumeration to be Converted</param>
        /// <returns></returns>
        public static LookAhead Convert(this FdsToPdcConversionPeriod conversionPeriod)
        {
            switch (conversionPeriod)
            {
                case FdsToPdcConversionPeriod.Frequency:
                    return LookAhead.Standard;
                case FdsToPdcConversionPeriod.TenthOfFrequency:
                    return LookAhead.TenthOfFrequency;
                case FdsToPdcConversionPeriod.LastFrequencyPoint:
                    return LookAhead.LastFrequencyPoint;
                // Unlisted conversion periods fall back to Standard, so a new engine value
                // silently behaves like Standard in the GUI.
                default:
                    return LookAhead.Standard;
            }
        }

        /// <summary>
        ///     Determines if a result view belongs to the family which needs two y-axises to be shown
        /// </summary>
        /// <returns>True if has two y-axises</returns>
        public static bool IsOfTypeNyquist(this ResultView resultView)
        {
            // Membership rests on the enum member's name starting with the shared prefix, so
            // renaming a ResultView member moves it in or out of this family.
            return resultView.ToString().StartsWith(ControlLabels.NyquistPrefix);
        }

        /// <summary>
        /// Picks the series shown for a view by fixed index into availablePointLineSeries, so the
        /// array must hold at least four entries for PdcIpol and at least two for the default
        /// views, or an IndexOutOfRangeException follows.
        /// </summary>
        public static IFeedablePointLineSeries[] FilterPointLineSeries(this ResultView resultView, IFeedablePointLineSeries[] availablePointLineSeries)
        {
            var availablePointLineSerieses = new List<IFeedablePointLineSeries>();
            switch (resultView)
            {
                // Single-curve views keep only the first series.
                case ResultView.BodeTangDelta:
                case ResultView.NyquistComplexZ:
                case ResultView.NyquistComplexE:
                case ResultView.NyquistComplexC:
                    availablePointLineSerieses.Add(availablePointLineSeries[0]);
                    break;
                // The time-based view uses the third and fourth series instead of the first two.
                case ResultView.PdcIpol:
                    availablePointLineSerieses.Add(availablePointLineSeries[2]);
                    availablePointLineSerieses.Add(availablePointLineSeries[3]);
                    break;
                default:
                    availablePointLineSerieses.Add(availablePointLineSeries[0]);
                    availablePointLineSerieses.Add(availablePointLineSeries[1]);
                    break;
            }

            return availablePointLineSerieses.ToArray();
        }

        /// <summary>
        ///     Determines if a result view belongs to the family of sweeps
        /// </summary>
        /// <returns>True if family of sweeps</returns>
        public static bool IsSweepBasedType(this ResultView resultView)
        {
            // Like the Nyquist check, this depends on the enum name starting with the Bode prefix.
            return resultView.ToString().StartsWith(ControlLabels.BodePrefix);
        }
        /// <summary>
        ///     Determines if a result view belongs to the family of time based measurements
        /// </summary>
        /// <returns>True if time based</returns>
        public static bool IsTimeBasedType(this ResultView resultView)
        {
            return resultView == ResultView.PdcIpol;
        }

        /// <summary>
        /// Determines the Display Resolution of measurement points per decade of frequency
        /// </summary>
        /// <returns>Points per Decade</returns>
        public static int GetDisplayResolution(this ResultView resultView)
        {
            // PdcIpol is drawn with 2 points per decade, every other view with 4.
            return resultView == ResultView.PdcIpol ? 2 : 4;
        }

        public static string GetXAxisUnit(this ResultView resultView)
        {
            switch (resultView)
            {
                case ResultView.PdcIpol:
                    return "s";
                case ResultView.NyquistComplexZ:
                    return "Ω";
                case ResultView.NyquistComplexE:
                    // The complex permittivity view has a dimensionless axis, so no unit is shown.
                    return string.Empty;
                case ResultView.NyquistComplexC:
                    return "F";
                default:
                    return "Hz";
            }
        }

        public static string GetTestPointUnit(this ResultView resultView)
        {
            return resultView == ResultView.PdcIpol ? "s" : "Hz";
        }

        /// <summary>
        /// rightSide only matters for the two-axis Bode views, where the right axis carries the
        /// phase in degrees; every other view returns the same unit for both sides.
        /// </summary>
        public static string GetYAxisUnit(this ResultView resultView, bool rightSide)
        {
            switch (resultView)
            {
                case ResultView.BodeCc:
                    return "F";
                case ResultView.NyquistComplexZ:
                    return "Ω";
                case ResultView.NyquistComplexC:
                    return "F";
                case ResultView.BodeRx:
                    return "Ω";
                case ResultView.BodeZPhase:
                    return rightSide ? "°" : "Ω";
                case ResultView.BodeYPhase:
                    return rightSide ? "°" : "S";
                case ResultView.PdcIpol:
                    return "A";
                // Views not listed, such as tan delta or power factor, are dimensionless and get
                // an empty unit.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Nyquist views plot one quantity against another, and power factor and tan delta have one
        /// axis only; all remaining views may show a second y-axis.
        /// </summary>
        public static bool SupportsTwoAxes(this ResultView resultView)
        {
            if (IsOfTypeNyquist(resultView))
                return false;

            if (resultView == ResultView.BodePowerFactor || resultView == ResultView.BodeTangDelta)
                return false;

            return true;
        }

        /// <summary>
        /// Calculates the Next free point value to use for displaying a measurement. Logic is as follows:
        /// returns first LineStyle whose PointSymbol group has less items than the allowed group size.
        /// If all used point shapes are already full, the first point shape that is not used yet is taken.
        /// </summary>
        /// <returns></returns>
        public static LineStyle CalculateNextStyle(this IEnumerable<Measurement> measurements)
        {
            List<LineStyle> lineStyles = measurements.Select(m => m.Trace.Style).ToList();
            // Counts how many traces use each point shape, ordered by shape number so the lowest
            // partly filled shape wins.
            List<Tuple<int, int>> lineStylesCount = lineStyles
                .GroupBy(s => s.PointShapeNumber)
                .Select(s => new Tuple<int, int>(s.Key, s.Count())).OrderBy(s => s.Item1).ToList();
            Tuple<int, int> styleToUse = lineStylesCount.FirstOrDefault(s => s.Item2 < CommonDefinitions.PointStyleGroupNumber);
            // When every used shape is full, the lowest unused shape number below
            // MaximumPointStyleGroupNumberRange is taken; if all of them are used too, First
            // throws InvalidOperationException.
            int pointShapeNumber = styleToUse?.Item1 ??
                Enumerable.Range(0, CommonDefinitions.MaximumPointStyleGroupNumberRange).Except(lineStylesCount.Select(s => s.Item1))
                .ToList().First();
            // The colour comes from the generator given the existing styles; only the point shape
            // is overridden afterwards.
            LineStyle lineStyle = LineStyleGenerator.GetStyle(LineStyleType.Solid, widthLine: 1, applyLineColor: true,
                applyPointColor: true, styleList: lineStyles);
            lineStyle.PointShapeNumber = pointShapeNumber;
            return lineStyle;
        }

        /// <summary>
        /// Characterization of the Decimal Seperator as String
        /// </summary>
        /// <param name="me">Source Enum</param>
        /// <returns></returns>
        public static string ToCharacterString(this DecimalSeparator me)
        {
            switch (me)
            {
                case DecimalSeparator.Dot:
                    return ".";
                case DecimalSeparator.Comma:
                    return ",";
                case DecimalSeparator.Auto:
                    // Auto follows the current thread culture, so the same setting can give "." or
                    // "," on different machines.
                    return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Characterization of the Fiel Seperator as String
        /// </summary>
        /// <param name="me">Source ENum</param>
        /// <returns></returns>
        public static string ToCharacterString(this FieldSeparator me)
        {
            switch (me)
            {
                case FieldSeparator.Semicolon:
                    return ";";
                case FieldSeparator.Comma:
                    return ",";
                case FieldSeparator.Tab:
                    return "\t";
                default:
                    return string.Empty;
            }
        }
    }
}
