using System;

namespace SolbeLor.Tools.Common.Logging
{
    /// <summary>
    /// Entry point for writing log entries. Entries go to the loggers that
    /// <see cref="StandardLogger"/> attached; without one nothing is written. Messages are given
    /// as functions and built only when their level is written.
    /// </summary>
    public static class Log
    {
        public static void Write(Func<string> message, string source = Categories.Generic, LogLevel level = LogLevel.Info,
            object sender = null, Exception exception = null)
        {
            StandardLogger.Write(message, source, level, sender, exception);
        }

        public static void Write(Func<string> message, LogLevel level)
        {
            StandardLogger.Write(message, Categories.Generic, level, null, null);
        }

        public static void Write(Exception exception, LogLevel level)
        {
            StandardLogger.Write(() => exception?.Message, Categories.Generic, level, null, exception);
        }
    }
}
