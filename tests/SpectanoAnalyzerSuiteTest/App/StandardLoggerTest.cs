using System;
using System.IO;
using NLog;
using SolbeLor.Tools.Common.Logging;
using Xunit;
using LogLevel = SolbeLor.Tools.Common.Logging.LogLevel;

namespace SpectanoAnalyzerSuiteTest.App
{
    /// <summary>
    /// The program attaches its log file from a setting whose path holds environment variables
    /// (%ALLUSERSPROFILE%\...); the log lands in the folder they name.
    /// </summary>
    public class StandardLoggerTest
    {
        [Fact]
        public void LogFilePathExpandsEnvironmentVariables()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SPECTANO_TEST_LOGS", folder);
            try
            {
                // Critical only, so the other tests' entries stay out of this file.
                StandardLogger.AttachNLogLogger(LogLevel.Critical, Path.Combine("%SPECTANO_TEST_LOGS%", "Suite.log"), udpPort: 0);
                Log.Write(() => "log path test", LogLevel.Critical);
                LogManager.Flush();

                Assert.True(File.Exists(Path.Combine(folder, "Suite.log")));
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
