#region Using Directives
using System;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Helper;
using SolbeLor.Spectano.Common;

#endregion

namespace SpectanoAnalyzerSuite.Common.DataManagement.Chart
{
    /// <summary>
    /// Provides the default min/max values and min/max control values for the axis of the result charts.
    /// </summary>
    public static class DefaultAxisValues
    {
        /// <summary>
        /// NaN marks "not initialized"; until InitializeDefaults stores a real number, XMin and
        /// XMax fall back to the built-in frequency and time limits.
        /// </summary>
        private static double minimumFrequency = Double.NaN;

        private static double maximumFrequency = Double.NaN;

        private static double minimumTime = Double.NaN;

        private static double maximumTime = Double.NaN;

        /// <summary>
        /// Initializes value defaults for X axis.
        /// </summary>
        /// <param name="fMin">The f minimum.</param>
        /// <param name="fMax">The f maximum.</param>
        /// <param name="tMin">The t minimum.</param>
        /// <param name="tMax">The t maximum.</param>
        public static void InitializeDefaults(double fMin, double fMax, double tMin, double tMax)
        {
            // The values are stored as given, with no ordering or range check, so fMin greater
            // than fMax reaches the chart unchanged. Passing NaN for any argument restores the
            // fallback for that bound only.
            minimumFrequency = fMin;
            maximumFrequency = fMax;
            minimumTime = tMin;
            maximumTime = tMax;
        }

        /// <summary>
        /// Gets the minimum X value for the chart.
        /// </summary>
        /// <param name="view">The view for which to get the minimum X value.</param>
        /// <returns>The minimum X value for the view.</returns>
        public static double XMin(ResultView view)
        {
            // Every view has an explicit case; a view value with no case throws instead of
            // yielding an unbounded axis.
            switch (view)
            {
                case ResultView.BodeTangDelta:
                case ResultView.BodePowerFactor:
                case ResultView.BodeRx:
                case ResultView.BodeCc:
                case ResultView.BodeEe:
                case ResultView.BodeZPhase:
                case ResultView.BodeYPhase:
                    // All Bode views share one frequency X axis, so a single configured minimum
                    // applies to all seven.
                    if (!double.IsNaN(minimumFrequency))
                    {
                        return minimumFrequency;
                    }
                    return MaterialAnalyzerCommonDefinitions.MinimumFdsOnlyFrequency;
                case ResultView.PdcIpol:
                    // Without a configured minimum time, the polarization current axis starts at
                    // zero seconds.
                    if (!double.IsNaN(minimumTime))
                    {
                        return minimumTime;
                    }
                    return 0.0;
                case ResultView.NyquistComplexZ:
                    return 0.0;
                case ResultView.NyquistComplexC:
                    // The Nyquist capacitance view starts above zero, unlike the impedance and
                    // permittivity views; its X and Y ranges match, 1e-13 to 1e-6.
                    return 1e-13;
                case ResultView.NyquistComplexE:
                    return 0.0;
                default:
                    throw new ArgumentOutOfRangeException("view", view, null);
            }
        }

        /// <summary>
        /// Gets the maximum X value for the chart.
        /// </summary>
        /// <param name="view">The view for which to get the maximum X value.</param>
        /// <returns>The maximum X value for the view.</returns>
        public static double XMax(ResultView view)
        {
            switch (view)
            {
                case ResultView.BodeTangDelta:
                case ResultView.BodePowerFactor:
                case ResultView.BodeRx:
                case ResultView.BodeCc:
                case ResultView.BodeEe:
                case ResultView.BodeZPhase:
                case ResultView.BodeYPhase:
                    // Mirrors XMin: NaN means no configured maximum, so the shared default maximum
                    // frequency is used.
                    if (!double.IsNaN(maximumFrequency))
                    {
                        return maximumFrequency;
                    }
                    return CommonDefinitions.MaximumFdsFrequency;
                case ResultView.PdcIpol:
                    if (!double.IsNaN(maximumTime))
                    {
                        return maximumTime;
                    }
                    return CommonDefinitions.MaximumPdcAxisTime;
                case ResultView.NyquistComplexZ:
                    return 1e11;
                case ResultView.NyquistComplexC:
                    return 1e-6;
                case ResultView.NyquistComplexE:
                    return 1000.0;
                default:
                    throw new ArgumentOutOfRangeException("view", view, null);
            }
        }

        /// <summary>
        /// Gets the minimum Y value for the chart.
        /// </summary>
        /// <param name="view">The view for which to get the minimum Y value.</param>
        /// <param name="axisNr">The index of the Y axis for which to get the minimum value.</param>
        /// <returns>The minimum Y value for the view.</returns>
        public static double YMin(ResultView view, int axisNr)
        {
            // axisNr only matters for views with two Y axes; other views ignore it and any index
            // yields the same value.
            switch (view)
            {
                case ResultView.BodeTangDelta:
                case ResultView.BodePowerFactor:
                    return 1e-4;
                case ResultView.BodeRx:
                    return 1.0;
                case ResultView.BodeCc:
                    return 1e-13;
                case ResultView.BodeEe:
                    // For BodeEe, axis 0 starts at 1e-11 and any other axis at 1e-13, while both
                    // share the 0.01 maximum in YMax.
                    return axisNr == 0 ? 1e-11 : 1e-13;
                case ResultView.BodeZPhase:
                case ResultView.BodeYPhase:
                    // Axis 0 holds the magnitude from 1 to 1e11; any other axis holds the phase in
                    // degrees, from -90 to +90.
                    return axisNr == 0 ? 1.0 : -90.0;
                case ResultView.PdcIpol:
                    return 1e-9;
                case ResultView.NyquistComplexZ:
                    return 0.0;
                case ResultView.NyquistComplexC:
                    return 1e-13;
                case ResultView.NyquistComplexE:
                    return 0.0;
                default:
                    throw new ArgumentOutOfRangeException("view", view, null);
            }
        }

        /// <summary>
        /// Gets the maximum y value for the chart.
        /// </summary>
        /// <param name="view">The view for which to get the maximum Y value.</param>
        /// <param name="axisNr">The index of the Y axis for which to get the maximum value.</param>
        /// <returns>The maximum Y value for the view.</returns>
        public static double YMax(ResultView view, int axisNr)
        {
            // Keep these cases in step with YMin so every view and axis gets a matching lower and
            // upper bound.
            switch (view)
            {
                case ResultView.BodeTangDelta:
                case ResultView.BodePowerFactor:
                    return 5.0;
                case ResultView.BodeRx:
                    return 1e11;
                case ResultView.BodeCc:
                    return 1e-6;
                case ResultView.BodeEe:
                    return 0.01;
                case ResultView.BodeZPhase:
                case ResultView.BodeYPhase:
                    return axisNr == 0 ? 1e11 : 90.0;
                case ResultView.PdcIpol:
                    return 7e-7;
                case ResultView.NyquistComplexZ:
                    return 1e11;
                case ResultView.NyquistComplexC:
                    return 1e-6;
                case ResultView.NyquistComplexE:
                    return 1000.0;
                default:
                    throw new ArgumentOutOfRangeException("view", view, null);
            }
        }
    }
}
