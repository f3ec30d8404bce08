/*
 * Registers the generic test cell type as a plugin. It exposes fixed plugin metadata and reports
 * no support for coating or guard rings. Once the global data manager is ready, it adds an Other
 * cell to the shared TestCellsManager registry under this plugin. The lifecycle methods required
 * by IPlugin are implemented explicitly and forward to the base class.
 */
using SolbeLor.Tools.PluginManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.Others.Cells;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SpectanoAnalyzerSuite.TestCells.Others
{
    [TestCellPlugin]
    public class Others : TestCellsPluginBase, ITestCellPlugin, IPlugin<ISpectanoApp>, IPlugin
    {
        /// <summary>
        /// The new modifier hides the base members, so these values apply when accessed through the
        /// Others type; Other reads the static PluginId for its own Id.
        /// </summary>
        new public static Guid PluginId => CommonDefinitions.OthersPluginId;
        new public Guid Id => CommonDefinitions.OthersPluginId;
        new public string Author => CommonMessages.SolbeLor;
        new public string AuthorEmail => CommonMessages.SolbeLorEMail;
        new public string AuthorUrl => CommonMessages.SolbeLorUrl;
        new public string Name => ControlLabels.TestCellTypeOthers;
        new public string Description => string.Empty;
        new public string IconKey => "Icons.Lab";

        public List<Guid> DependingOnPlugins => new List<Guid>();
        public bool SupportsCoating => false;
        public bool SupportsGuardRings => false;
        public bool SupportsGuardRingsReadOnly => false;
        public bool DefaultValueGuardRings => SupportsGuardRings;
        public bool DefaultValueCoating => false;

        protected override void GlobalDataManager_Ready()
        {
            base.GlobalDataManager_Ready();

            // The list is created only when missing, so an entry already registered for this
            // plugin is kept and appended to.
            if (TestCellsManager.TestCells.ContainsKey(this) == false)
            {
                TestCellsManager.TestCells.Add(this, new List<ITestCell<ITestCellSettings>>());
            }
            // The cast throws if Initialize returns something that is not an
            // ITestCell<ITestCellSettings>.
            TestCellsManager.TestCells[this].Add((ITestCell<ITestCellSettings>)new Other().Initialize(Id));
        }
        public bool AllowMultipleReferenceMeasurements { get; } = true;
        Task<bool> IPlugin<ISpectanoApp>.InitializeAsync(ISpectanoApp app) => base.InitializeAsync(app);
        Task<bool> IPlugin.InstallAsync() => base.InstallAsync();
        Task<bool> IPlugin.UpdateAsync(SolbeLor.Tools.PluginManagement.Helper.PluginVersion baseVersion) => base.UpdateAsync(baseVersion);
        Task<bool> IPlugin.UninstallAsync() => base.UninstallAsync();
    }
}
