/*
 * Sends two fixed-name telemetry events with no properties or metrics; when
 * TelemetryManager.Client is null the null-conditional call skips sending.
 */
using SolbeLor.Tools.Telemetry;

namespace SpectanoAnalyzerSuite.Common.Telemetry
{
    public static partial class EventTracking
    {
        public static class Common
        {
            public static void OpenAnalysis()
            {
                TelemetryManager.Client?.TrackEvent("Common-OpenAnalysis");
            }

            public static void OpenHelp()
            {
                TelemetryManager.Client?.TrackEvent("Common-OpenHelp");
            }
        }
    }
}
