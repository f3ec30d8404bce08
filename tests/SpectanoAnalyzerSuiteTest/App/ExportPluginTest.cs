using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolbeLor.Tools.PluginManagement;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SolbeLor.Tools.PluginManagement.Management;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Values;
using Xunit;
using CommonSettings = SpectanoAnalyzerSuite.Common.Properties.Settings;

namespace SpectanoAnalyzerSuiteTest.App
{
    /// <summary>
    /// The app loads its plugins as App.LoadPluginsAsync does: "*Plugin.dll" from the plugins directory through
    /// PluginManager. The export plugin is copied there from the test's output, as the app's build copies it.
    /// </summary>
    public class ExportPluginTest : IDisposable
    {
        private const string PluginFile = "SpectanoAnalyzerSuite.ExportPlugin.dll";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty plugins
        /// folder.
        /// </summary>
        private readonly string pluginsDirectory = Path.Combine(Path.GetTempPath(), "SasPlugins" + Guid.NewGuid().ToString("N"));

        public ExportPluginTest()
        {
            Directory.CreateDirectory(pluginsDirectory);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginFile), Path.Combine(pluginsDirectory, PluginFile));
        }

        public void Dispose()
        {
            // A file still in use leaves the folder behind rather than failing the test.
            try { Directory.Delete(pluginsDirectory, true); } catch (IOException) { }
        }

        private Task<PluginLoadResult<IPlugin<ISpectanoApp>>> LoadExportPluginsAsync(PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp> manager)
        {
            return manager.LoadPluginsAsync<ExportPluginAttribute>(null, pluginsDirectory, false, "*Plugin.dll",
                SearchOption.TopDirectoryOnly, null);
        }

        private PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp> CreateManager()
        {
            // The plugin store lives in the temporary folder, so the user's plugin list is not
            // touched.
            return new PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp>(new XmlPluginStore(Path.Combine(pluginsDirectory, "Plugins.xml")));
        }

        private static Measurement CreateMeasurement(string name, double scale)
        {
            var trace = new DataTrace();
            // The points are added at 1000 Hz before 10 Hz, but the file lists 10 Hz first, so the
            // export orders them by frequency.
            trace.RawValues.FdsValues.Add(1000, new FdsMeasurementResult { Result = new FdsValue(1000, 2.5 * scale, -0.25 * scale) });
            trace.RawValues.FdsValues.Add(10, new FdsMeasurementResult { Result = new FdsValue(10, 3.5 * scale, -0.5 * scale) });
            trace.RawValues.PolarizationValues.Add(1.5, new PdcMeasurementResult { Result = new PdcValue(1.5, 0.125 * scale) });
            return new Measurement { MeasurementName = name, Trace = trace };
        }

        [Fact]
        public async Task ExportPluginWritesTheTestAsCsvWithTheConfiguredSeparators()
        {
            var manager = CreateManager();
            var result = await LoadExportPluginsAsync(manager);
            var plugin = manager.PluginDirectory[typeof(ExportPluginAttribute)].FirstOrDefault() as IExportPlugin;
            Assert.NotNull(plugin);
            Assert.Empty(result.FailedPlugins);

            var settings = CommonSettings.Default;
            // The settings instance is shared. The old separators are restored in finally, so
            // other tests see them even if the export throws.
            var (field, decimalSeparator) = (settings.FieldSeparator, settings.DecimalSeparator);
            settings.FieldSeparator = FieldSeparator.Tab;
            settings.DecimalSeparator = DecimalSeparator.Comma;
            var file = Path.Combine(pluginsDirectory, "Test.csv");
            try
            {
                plugin.GetType().GetMethod("Export").Invoke(plugin,
                    new object[] { file, new List<Measurement> { CreateMeasurement("M 1", 1), CreateMeasurement("M 2", 2) } });
            }
            finally
            {
                (settings.FieldSeparator, settings.DecimalSeparator) = (field, decimalSeparator);
            }

            var lines = File.ReadAllLines(file).Select(l => l.Split('\t')).ToList();
            Assert.Equal(new[] { "Measurement", "Frequency [Hz]", "C' [F]", "C'' [F]", "tan delta" }, lines[0]);
            // Only four fields are compared at 10 Hz. Tan delta there is 0.5 / 3.5 = 0.142857…,
            // whose formatted digits are not fixed by the test. At 1000 Hz it is 0.25 / 2.5 = 0.1,
            // so "0,1".
            Assert.Equal(new[] { "M 1", "10", "3,5", "-0,5" }, lines[1].Take(4));
            Assert.Equal(new[] { "M 1", "1000", "2,5", "-0,25", "0,1" }, lines[2]);
            // The values are scaled by 2 for M 2: 3.5 × 2 = 7 and -0.5 × 2 = -1.
            Assert.Equal(new[] { "M 2", "10", "7", "-1" }, lines[3].Take(4));
            Assert.Equal(new[] { "M 2", "1000", "5", "-0,5", "0,1" }, lines[4]);
            Assert.Equal(new[] { string.Empty }, lines[5]);
            Assert.Equal(new[] { "M 1", "Polarization", "1,5", "0,125" }, lines[7]);
            Assert.Equal(new[] { "M 2", "Polarization", "1,5", "0,25" }, lines[8]);
            Assert.Equal(9, lines.Count);
        }

        [Fact]
        public async Task PluginAssemblyThatFailsToLoadIsReportedWhileTheOthersLoad()
        {
            var broken = Path.Combine(pluginsDirectory, "SpectanoAnalyzerSuite.BrokenPlugin.dll");
            // The name matches "*Plugin.dll", so the loader tries the file. Its text content is
            // not an assembly and gives BadImageFormatException.
            File.WriteAllText(broken, "not an assembly");

            var result = await LoadExportPluginsAsync(CreateManager());

            var failed = Assert.Single(result.FailedPlugins);
            Assert.Equal(broken, failed.File);
            Assert.IsType<BadImageFormatException>(failed.Exception);
            Assert.IsAssignableFrom<IExportPlugin>(Assert.Single(result.LoadedPlugins));
        }
    }
}
