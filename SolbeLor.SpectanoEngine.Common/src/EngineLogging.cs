/*
 * Sends the engine's log entries to the shared Log under the Engine category. The string overloads
 * fix a level and go through the private Write, so every entry reaches Log.Write the same way. The
 * Func overloads hand the caller's delegate on unchanged. The exception overloads log at Error
 * level, either with the exception's own message or with one the caller gives.
 */
using System;
using SolbeLor.Tools.Common.Logging;

namespace SolbeLor.SpectanoEngine.Common
{
    /// <summary>
    /// The engine's logging front: entries go to the common log under the Engine category, with
    /// their level and the object that wrote them.
    /// </summary>
    public static class EngineLogging
    {
        public static void WriteVerbose(string message, object sender = null)
        {
            Write(LogLevel.Verbose, message, sender, null);
        }

        public static void WriteDebug(string message, object sender = null)
        {
            Write(LogLevel.Debug, message, sender, null);
        }

        /// <summary>
        /// The message is built only when debug entries are written.
        /// </summary>
        public static void WriteDebug(Func<string> message, object sender = null)
        {
            Log.Write(message, Categories.Engine, LogLevel.Debug, sender);
        }

        /// <summary>
        /// The Verbose counterpart of the lazy WriteDebug overload: the delegate is passed on
        /// unchanged, so the caller's text is not built here.
        /// </summary>
        public static void WriteVerbose(Func<string> message, object sender = null)
        {
            Log.Write(message, Categories.Engine, LogLevel.Verbose, sender);
        }

        public static void WriteInformation(string message, object sender = null)
        {
            Write(LogLevel.Info, message, sender, null);
        }

        public static void WriteWarning(string message, object sender = null)
        {
            Write(LogLevel.Warning, message, sender, null);
        }

        public static void WriteError(string message, object sender = null)
        {
            Write(LogLevel.Error, message, sender, null);
        }

        public static void WriteCritical(string message, object sender = null)
        {
            Write(LogLevel.Critical, message, sender, null);
        }

        public static void WriteException(Exception exception, object sender = null)
        {
            // The null-conditional means a null exception gives a null message instead of throwing
            // here.
            Write(LogLevel.Error, exception?.Message, sender, exception);
        }

        public static void WriteException(Exception exception, string message, object sender)
        {
            // The caller's message is used in place of the exception's own Message, but the
            // exception itself is still passed along.
            Write(LogLevel.Error, message, sender, exception);
        }

        private static void Write(LogLevel level, string message, object sender, Exception exception)
        {
            // The message is already built, so the lambda only captures it. This lets the string
            // overloads use the same delegate-taking Log.Write as the Func overloads.
            Log.Write(() => message, Categories.Engine, level, sender, exception);
        }
    }
}
