using System;
using Microsoft.ApplicationInsights;

namespace SolbeLor.Tools.Telemetry.OperatingSystemExceptions
{
    /// <summary>
    /// Reports exceptions that end the process, through the client that is current at that moment
    /// (none once consent is withdrawn).
    /// </summary>
    internal static class UnhandledExceptionTracker
    {
        private static bool attached;

        internal static void Attach(Func<TelemetryClient> client)
        {
            if (attached) return;
            attached = true;

            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                var current = client();
                if (current == null || !(e.ExceptionObject is Exception exception)) return;
                current.TrackException(exception);
                current.Flush();
            };
        }
    }
}
