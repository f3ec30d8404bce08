using System;
using System.Runtime.ExceptionServices;
using SolbeLor.Tools.Common.Logging;

namespace SolbeLor.Tools.Common
{
    /// <summary>
    /// Central sink for exceptions caught where they must not escape (callbacks, event handlers):
    /// they are written to the log with their original stack trace and not thrown again.
    /// </summary>
    public static class ErrorHandler
    {
        public static void OnException(object sender, ExceptionDispatchInfo exceptionInfo)
        {
            var exception = exceptionInfo?.SourceException;
            if (exception == null)
                return;

            Log.Write(() => $"Unhandled exception: {exception.Message}", Categories.Generic, LogLevel.Error, sender, exception);
        }
    }
}
