/*
 * Reports measurement-related actions as telemetry events, and nothing is sent when no telemetry
 * client is set. StartMeasurement sends the text properties and numeric metrics that the
 * Properties and Metrics helpers read from the managers held by the GlobalDataManager. The other
 * events attach one or two simple properties or none.
 */
using SolbeLor.Tools.Telemetry;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.Telemetry
{
    public static partial class EventTracking
    {
        public static class Measurement
        {
            public static void StartMeasurement(bool startAll, GlobalDataManager globalDataManager)
            {
                // The arguments are evaluated in order, so Properties.Measurement reads the
                // managers first and Metrics.Measurement reads them again. The event therefore
                // carries string and double versions of several of the same keys.
                TelemetryManager.Client?.TrackEvent(
                    "Measurement-StartMeasurement",
                    Properties.Measurement(globalDataManager),
                    Metrics.Measurement(globalDataManager));
            }

            public static void StartAirReference(int number)
            {
                TelemetryManager.Client?.TrackEvent(
                    "Measurement-StartAirReference",
                    Properties.Number(number));
            }

            public static void DeActivateAirReference(bool isActive, bool isValid)
            {
                // IsActive creates the dictionary and IsValid adds to it, so one dictionary
                // carries both keys, for example IsActive "False" and IsValid "True".
                TelemetryManager.Client?.TrackEvent(
                    "Measurement-DeActivateAirReference",
                    Properties.IsValid(isValid, Properties.IsActive(isActive)));
            }

            public static void ChangeChartView(ResultView view, bool isMeasurementActive)
            {
                TelemetryManager.Client?.TrackEvent(
                    "Measurement-ChangeChartView",
                    Properties.ChartView(view));
            }

            public static void RecalculatePdcDataChanged(bool isActive)
            {
                TelemetryManager.Client?.TrackEvent(
                    "Measurement-RecalculatePdcDataChanged",
                    Properties.IsActive(isActive));
            }

            public static void ConvertFdsToPdc(object parameters)
            {
                TelemetryManager.Client?.TrackEvent("Measurement-ConvertFdsToPdc");
            }
        }
    }
}
