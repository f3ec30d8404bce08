/*
 * Reports file-related user actions as telemetry events, and nothing is sent when no telemetry
 * client is set. The two save events attach a Success property and counts of executed and
 * not-executed traces. The other events carry no data.
 */
using SolbeLor.Tools.Telemetry;

namespace SpectanoAnalyzerSuite.Common.Telemetry
{
    public static partial class EventTracking
    {
        public static class Files
        {
            public static void SaveFile(bool success, int tracesExecuted, int tracesNotExecuted)
            {
                // No dictionary is passed to either helper, so each builds a new dictionary with
                // its keys, for example Success "True" and tracesExecuted 4.
                TelemetryManager.Client?.TrackEvent("Files-SaveFile", Properties.Success(success), Metrics.TraceStatus(tracesExecuted, tracesNotExecuted));
            }

            public static void SaveFileAs(bool success, int tracesExecuted, int tracesNotExecuted)
            {
                TelemetryManager.Client?.TrackEvent("Files-SaveFileAs", Properties.Success(success), Metrics.TraceStatus(tracesExecuted, tracesNotExecuted));
            }

            public static void CloneMeasurement()
            {
                TelemetryManager.Client?.TrackEvent("Files-CloneMeasurement");
            }

            public static void CsvExport()
            {
                TelemetryManager.Client?.TrackEvent("Files-CsvExport");
            }

            public static void UnlockSettings()
            {
                TelemetryManager.Client?.TrackEvent("Files-UnlockSettings");
            }
        }
    }
}
