using System;
using System.Collections.Generic;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace SolbeLor.Tools.Common.Logging
{
    /// <summary>
    /// Attaches the NLog targets that <see cref="Log"/> writes to: a log file and a UDP stream in
    /// log4j XML form for a log viewer. Attaching a file or a stream again replaces the earlier one
    /// of the same kind, so a program can redirect its log at run time.
    /// </summary>
    public static class StandardLogger
    {
        private const string FileTargetName = "file";
        private const string UdpTargetName = "udp";
        private const string DebuggerTargetName = "debugger";
        private const string DefaultUdpHost = "localhost";
        private const string FileLayout =
            "${longdate} | ${level:uppercase=true:padding=-5} | ${logger} | ${event-properties:item=sender} | ${message}${onexception:${newline}${exception:format=tostring}}";

        private static readonly object SyncRoot = new object();
        private static readonly Dictionary<string, Tuple<Target, LogLevel>> Attached = new Dictionary<string, Tuple<Target, LogLevel>>();

        /// <summary>
        /// Attaches the standard loggers: a file when <paramref name="loggingFileName"/> is given and a
        /// UDP stream to <paramref name="udpHost"/> (this machine when null) when
        /// <paramref name="udpPort"/> is positive. <paramref name="asynchronous"/> writes from a
        /// background queue, <paramref name="writeToDebugger"/> also writes to an attached debugger.
        /// </summary>
        public static void AttachNLogLogger(LogLevel logLevel, string loggingFileName = null, int udpPort = 9992,
            string udpHost = null, bool asynchronous = false, bool writeToDebugger = false)
        {
            lock (SyncRoot)
            {
                if (!string.IsNullOrEmpty(loggingFileName))
                    Attached[FileTargetName] = Tuple.Create(Wrap(CreateFileTarget(loggingFileName), asynchronous), logLevel);

                if (udpPort > 0)
                {
                    var udp = new Log4JXmlTarget(UdpTargetName)
                    {
                        Address = $"udp://{udpHost ?? DefaultUdpHost}:{udpPort}",
                    };
                    Attached[UdpTargetName] = Tuple.Create(Wrap(udp, asynchronous), logLevel);
                }

                if (writeToDebugger)
                    Attached[DebuggerTargetName] = Tuple.Create((Target)new DebuggerTarget(DebuggerTargetName) { Layout = FileLayout }, logLevel);

                Apply();
            }
        }

        /// <summary>
        /// Writes the log to the file at <paramref name="path"/> from <paramref name="level"/> up.
        /// </summary>
        public static void AttachFileLogger(string path, LogLevel level)
        {
            lock (SyncRoot)
            {
                Attached[FileTargetName] = Tuple.Create((Target)CreateFileTarget(path), level);
                Apply();
            }
        }

        internal static void Write(Func<string> message, string source, LogLevel level, object sender, Exception exception)
        {
            var logger = LogManager.GetLogger(string.IsNullOrEmpty(source) ? Categories.Generic : source);
            var nlogLevel = ToNLog(level);
            if (!logger.IsEnabled(nlogLevel))
                return;

            var logEvent = new LogEventInfo(nlogLevel, logger.Name, message?.Invoke()) { Exception = exception };
            if (sender != null)
                logEvent.Properties["sender"] = sender.GetType().FullName;
            logger.Log(logEvent);
        }

        internal static NLog.LogLevel ToNLog(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Verbose: return NLog.LogLevel.Trace;
                case LogLevel.Debug: return NLog.LogLevel.Debug;
                case LogLevel.Info: return NLog.LogLevel.Info;
                case LogLevel.Warning: return NLog.LogLevel.Warn;
                case LogLevel.Error: return NLog.LogLevel.Error;
                default: return NLog.LogLevel.Fatal;
            }
        }

        private static FileTarget CreateFileTarget(string path)
        {
            // Setting paths hold environment variables (%ALLUSERSPROFILE%\...).
            return new FileTarget(FileTargetName) { FileName = Environment.ExpandEnvironmentVariables(path), Layout = FileLayout };
        }

        private static Target Wrap(Target target, bool asynchronous)
        {
            return asynchronous ? new AsyncTargetWrapper(target.Name, target) : target;
        }

        private static void Apply()
        {
            var configuration = new LoggingConfiguration();
            foreach (var attached in Attached.Values)
            {
                configuration.AddTarget(attached.Item1);
                configuration.AddRule(ToNLog(attached.Item2), NLog.LogLevel.Fatal, attached.Item1);
            }

            LogManager.Configuration = configuration;
        }
    }
}
