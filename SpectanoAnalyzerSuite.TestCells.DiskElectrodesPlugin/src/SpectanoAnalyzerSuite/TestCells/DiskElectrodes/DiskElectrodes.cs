using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolbeLor.Tools.PluginManagement.Helper;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes
{
    /// <summary>
    ///     A Pt-Guarded, optionally Coated, Diskelectrode
    /// </summary>
    [TestCellPlugin]
    public class DiskElectrodes : TestCellsPluginBase, ITestCellPlugin
    {
        private static readonly Guid DiskElectrodesPluginId = CommonDefinitions.DiskElectrodesPluginId;

        /// <summary>
        ///     The globally unique Id of this plugin
        /// </summary>
        public new static Guid PluginId => DiskElectrodesPluginId;

        #region Implementation of IPlugin

        /// <summary>
        ///     The globally unique Id of this plugin
        /// </summary>
        public Guid Id => DiskElectrodesPluginId;

        /// <summary>
        ///     The name of the author of the plugin
        /// </summary>
        public string Author => CommonMessages.SolbeLor;

        /// <summary>
        ///     The Email-Address of the author of the plugin
        /// </summary>
        public string AuthorEmail => CommonMessages.SolbeLorEMail;

        /// <summary>
        ///     The URL of the authors website
        /// </summary>
        public string AuthorUrl => CommonMessages.SolbeLorUrl;

        /// <summary>
        ///     The name of the plugin
        /// </summary>
        public new string Name => ControlLabels.TestCellTypeDiskElectrodes;

        /// <summary>
        ///     A short description of what the plugin does
        /// </summary>
        public new string Description => string.Empty;

        /// <summary>
        ///     The key for the icon used to represent this plugin in frontends
        /// </summary>
        public new string IconKey => "Icons.Lab";

        /// <summary>
        ///     A list of the Ids of the plugins that are required to run this plugin
        /// </summary>
        public new List<Guid> DependingOnPlugins => new List<Guid>();

        #endregion Implementation of IPlugin

        /// <summary>
        ///     Indicates whether the guard-ring setting is read-only
        /// </summary>
        public bool SupportsGuardRingsReadOnly { get; }

        /// <summary>
        ///     The default value for the use of a guard-ring
        /// </summary>
        public bool DefaultValueGuardRings => SupportsGuardRings;

        /// <summary>
        ///     The default value for the coating of the sample
        /// </summary>
        public bool DefaultValueCoating => false;

        /// <summary>
        ///     Called when the globals are initialized
        /// </summary>
        protected override void GlobalDataManager_Ready()
        {
            // The base call runs first so the shared test-cell state it prepares is in place
            // before this plugin registers its cells.
            base.GlobalDataManager_Ready();

            // The list for this plugin is created only once; later calls reuse it instead of
            // replacing cells already registered.
            if (!TestCellsManager.TestCells.ContainsKey(this))
            {
                TestCellsManager.TestCells.Add(this, new List<TestCells.Common.ITestCell<TestCells.Common.ITestCellSettings>>());
            }

            // Each call appends four new cells without checking for earlier ones, so running this
            // handler twice leaves duplicates in the list.
            TestCellsManager.TestCells[this].Add(new Cells.Disk().Initialize(Id));
            TestCellsManager.TestCells[this].Add(new Cells.DiskWithGuard().Initialize(Id));
            TestCellsManager.TestCells[this].Add(new Cells.DiskWithCoating().Initialize(Id));
            TestCellsManager.TestCells[this].Add(new Cells.DiskWithGuardAndCoating().Initialize(Id));
        }

        /// <summary>
        ///     Indicates whether this <see cref="ITestCellPlugin" /> supports the coating of
        ///     the sample
        /// </summary>
        public new bool SupportsCoating { get; } = true;

        /// <summary>
        /// Indicates whether this <see cref="ITestCellPlugin" /> supports the use of a guard-ring around the sample
        /// </summary>
        public new bool SupportsGuardRings { get; } = true;

        /// <summary>
        /// Indicates whether multiple different electrode-materials (Reference-Steel) can be used in the current test cell
        /// </summary>
        public bool AllowMultipleReferenceMeasurements { get; } = true;

        #region Implementation of IPlugin<ISpectanoApp>

        /// <summary>
        /// Explicit interface implementations forward to the base class, so the plugin manager
        /// reaches the shared install and initialize logic through the interface.
        /// </summary>
        Task<bool> IPlugin<ISpectanoApp>.InitializeAsync(ISpectanoApp app) => base.InitializeAsync(app);

        #endregion Implementation of IPlugin<ISpectanoApp>

        #region Implementation of IPlugin

        /// <summary>
        /// These forwarders keep the base behaviour while this class hides other base members with
        /// new.
        /// </summary>
        Task<bool> IPlugin.InstallAsync() => base.InstallAsync();

        /// <summary>
        /// Called when the version of the plugin in place is different from the version recorded in the appication's state.
        /// Can be used do perform update migration
        /// </summary>
        /// <param name="baseVersion">The version of this plugin that the application was last known to have run.</param>
        Task<bool> IPlugin.UpdateAsync(PluginVersion baseVersion) => base.UpdateAsync(baseVersion);

        /// <summary>
        /// Called when the plugin is about to be disposed of. Use this for cleanup
        /// </summary>
        Task<bool> IPlugin.UninstallAsync() => base.UninstallAsync();

        #endregion Implementation of IPlugin
    }
}
