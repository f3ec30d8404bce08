/*
 * Loads the four test-cell plugin assemblies the way the app does, from a temporary plugins
 * directory that exists only for one test. xUnit builds a new instance for each test, so the
 * constructor copies the assemblies into a fresh directory and Dispose removes it again. One test
 * only loads the plugins and checks their ids. The other builds a minimal global data manager by
 * reflection and attaches it to the host app before loading. It then raises the ready event and
 * checks which cells each plugin registered, so the order is: attach the manager, load the
 * plugins, raise the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.PluginManagement;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SolbeLor.Tools.PluginManagement.Management;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Manager;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuiteTest.Gui;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.TestCells
{
    /// <summary>
    /// The app loads the test-cell plugins as App.PreparePluginsAsync does: "*Plugin.dll" from its plugins directory
    /// through PluginManager with the TestCellPlugin attribute. The four plugin assemblies are copied there from the
    /// test's output, as the app's build copies them.
    /// </summary>
    public class TestCellPluginsTest : IDisposable
    {
        /// <summary>
        /// Each name must exist in the test's output directory, or File.Copy in the constructor
        /// throws and every test of the class fails.
        /// </summary>
        private static readonly string[] PluginFiles =
        {
            "SpectanoAnalyzerSuite.CylindricalElectrodesPlugin.dll",
            "SpectanoAnalyzerSuite.TestCells.DiskElectrodesPlugin.dll",
            "SpectanoAnalyzerSuite.Dsh100ElectrodesPlugin.dll",
            "SpectanoAnalyzerSuite.TestCells.OthersPlugin.dll"
        };

        /// <summary>
        /// A new GUID ("N" gives 32 hex digits, no hyphens) per instance keeps each test's copies
        /// and its Plugins.xml apart from those of other tests.
        /// </summary>
        private readonly string pluginsDirectory = Path.Combine(Path.GetTempPath(), "SasCellPlugins" + Guid.NewGuid().ToString("N"));

        public TestCellPluginsTest()
        {
            Directory.CreateDirectory(pluginsDirectory);
            foreach (var file in PluginFiles)
            {
                // Copies without overwrite, which cannot clash because the directory was just
                // created empty.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(pluginsDirectory, file));
            }
        }

        public void Dispose()
        {
            // Deletes the directory recursively; an IOException, for example from a file still in
            // use, is ignored so that cleanup does not fail the test.
            try { Directory.Delete(pluginsDirectory, true); } catch (IOException) { }
        }

        /// <summary>
        /// The members of the app the plugins use: the ready event they subscribe to and the global data manager
        /// they take the test cells manager from.
        /// </summary>
        private sealed class PluginHostApp : ISpectanoApp
        {
            public PluginHostApp()
            {
                // The event has to exist before the plugins load, because they subscribe to it
                // during loading.
                GlobalDataManagerReady = new GlobalEvent(this, nameof(GlobalDataManagerReady));
            }

            public NativePowerRequests PowerRequests => null;
            public DeviceManager DeviceManager => null;
            public SpectanoMainWindowManagerBase MainWindowManager => null;
            /// <summary>
            /// Settable so that AddTestCellsManager can attach the prepared manager before the
            /// ready event is raised.
            /// </summary>
            public GlobalDataManager GlobalDataManager { get; set; }
            public GlobalEvent GlobalDataManagerReady { get; }
            public PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp> PluginManager => null;
            public object TryFindResource(object resourceKey) => null;
        }

        private async Task<PluginLoadResult<IPlugin<ISpectanoApp>>> LoadTestCellPluginsAsync(ISpectanoApp app)
        {
            // The store file sits in the temporary directory, so it is deleted along with the
            // copied assemblies.
            var manager = new PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp>(new XmlPluginStore(Path.Combine(pluginsDirectory, "Plugins.xml")));
            // With TopDirectoryOnly, the "*Plugin.dll" pattern matches just the four copied files.
            return await manager.LoadPluginsAsync<TestCellPluginAttribute>(app, pluginsDirectory, false, "*Plugin.dll",
                SearchOption.TopDirectoryOnly, null);
        }

        [Fact]
        public async Task LoadingThePluginsDirectoryFindsAndInitializesTheFourTestCellPlugins()
        {
            var result = await LoadTestCellPluginsAsync(new PluginHostApp());

            Assert.Empty(result.FailedPlugins);
            Assert.All(result.LoadedPlugins, p => Assert.IsAssignableFrom<ITestCellPlugin>(p));
            // Both id lists are sorted, so the order in which the plugins load does not matter.
            Assert.Equal(
                new[] { CommonDefinitions.CylindricalElectrodesPluginId, CommonDefinitions.DiskElectrodesPluginId, CommonDefinitions.Dsh100ElectrodesPluginId, CommonDefinitions.OthersPluginId }.OrderBy(g => g),
                result.LoadedPlugins.Select(p => p.Id).OrderBy(g => g));
        }

        /// <summary>
        /// A global data manager holding only the test cells manager, as GlobalDataManager.InitializeManagers leaves
        /// it with an empty cell list (TestCellsManager.Initialize needs the running SpectanoApp, a WPF application).
        /// </summary>
        private static TestCellsManager AddTestCellsManager(PluginHostApp app)
        {
            // GetUninitializedObject runs no constructor, so the managers field starts as null and
            // must be filled in by hand below.
            var globalDataManager = (GlobalDataManager)FormatterServices.GetUninitializedObject(typeof(GlobalDataManager));
            var managersField = typeof(GlobalDataManagerBase).GetField("managers", BindingFlags.Instance | BindingFlags.NonPublic);
            // Creates an empty list of the field's own type; Activator needs that type to have a
            // parameterless constructor.
            var managers = (IList)Activator.CreateInstance(managersField.FieldType);
            managersField.SetValue(globalDataManager, managers);

            var testCellsManager = new TestCellsManager();
            // The dictionary starts empty and is filled by the plugins when the ready event is
            // raised.
            typeof(TestCellsManager).GetProperty(nameof(TestCellsManager.TestCells))
                .SetValue(testCellsManager, new Dictionary<ITestCellPlugin, List<ITestCell<ITestCellSettings>>>());
            managers.Add(testCellsManager);
            app.GlobalDataManager = globalDataManager;
            return testCellsManager;
        }

        [WpfFact]
        public async Task GlobalDataManagerReadyRegistersEachPluginsCellsInTheTestCellsManager()
        {
            var app = new PluginHostApp();
            var testCellsManager = AddTestCellsManager(app);
            await LoadTestCellPluginsAsync(app);

            // Raising the event after loading lets the subscribed plugins add their cells; raised
            // before loading, the dictionary would stay empty.
            app.GlobalDataManagerReady.Raise(app);

            var cellCounts = testCellsManager.TestCells.ToDictionary(e => e.Key.Id, e => e.Value.Count);
            Assert.Equal(2, cellCounts[CommonDefinitions.CylindricalElectrodesPluginId]);
            Assert.Equal(4, cellCounts[CommonDefinitions.DiskElectrodesPluginId]);
            Assert.Equal(2, cellCounts[CommonDefinitions.Dsh100ElectrodesPluginId]);
            Assert.Equal(1, cellCounts[CommonDefinitions.OthersPluginId]);
            // Every cell's TestCellGroup must match the id of the plugin it is filed under.
            Assert.All(testCellsManager.TestCells, e => Assert.All(e.Value, c => Assert.Equal(e.Key.Id, c.TestCellGroup)));

            // The default cell of a new test is the coated DSH100 cell with guard ring.
            var defaultCell = testCellsManager.GetDefaultTestCell();
            // GetTestCellType finds the plugin that owns a cell from the id of that cell's
            // settings.
            Assert.Equal(CommonDefinitions.Dsh100ElectrodesPluginId, testCellsManager.GetTestCellType(defaultCell.Settings.Id).Id);
            Assert.True(defaultCell.IsCoated && defaultCell.HasGuardRing);
        }
    }
}
