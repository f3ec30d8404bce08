/*
 * Registers the cylindrical electrodes plugin and, once global data is ready, adds one guarded and
 * one unguarded cylindrical cell to the test cell registry under this plugin. The remaining
 * members report fixed metadata: guard rings are supported and on by default, there is no coating,
 * and there are no dependencies.
 */
namespace SpectanoAnalyzerSuite.CylindricalElectrodes
{
    using System;
    using System.Collections.Generic;
    using Common;
    using Common.Helper;
    using Common.Interfaces;
    using Common.Plugins.Interfaces;
    using SolbeLor.Tools.PluginManagement.Interfaces;
    using ResourceLibrary;

    [TestCellPlugin]
    public class CylindricalElectrodes : TestCellsPluginBase, ITestCellPlugin, IPlugin<ISpectanoApp>, IPlugin
    {
        private static readonly Guid CylindricalElectrodesPluginId = CommonDefinitions.CylindricalElectrodesPluginId;

        public static Guid PluginId => CylindricalElectrodesPluginId;

        public Guid Id => CylindricalElectrodesPluginId;

        public bool SupportsGuardRings { get; } = true;

        /// <summary>
        /// Never assigned, so it is false, as are SupportsGuardRingsReadOnly and
        /// AllowMultipleReferenceMeasurements.
        /// </summary>
        public bool SupportsCoating { get; }

        public string Author => CommonMessages.SolbeLor;

        public string AuthorEmail => CommonMessages.SolbeLorEMail;

        public string AuthorUrl => CommonMessages.SolbeLorUrl;

        public string Name => ControlLabels.TestCellTypeCylindricalElectrodes;

        public string Description => string.Empty;

        public string IconKey => "Icons.Lab";

        public List<Guid> DependingOnPlugins => new List<Guid>();

        public bool DefaultValueGuardRings => SupportsGuardRings;

        public bool DefaultValueCoating => false;

        public bool SupportsGuardRingsReadOnly { get; }
        public bool AllowMultipleReferenceMeasurements { get; }

        protected override void GlobalDataManager_Ready()
        {
            // Base handling runs first, before this plugin touches the registry.
            base.GlobalDataManager_Ready();

            // The key check only guards creating the list; each call still appends two new cells,
            // each initialized with this plugin's Id.
            if (!TestCellsManager.TestCells.ContainsKey(this))
            {
                TestCellsManager.TestCells.Add(this, new List<TestCells.Common.ITestCell<TestCells.Common.ITestCellSettings>>());
            }
            TestCellsManager.TestCells[this].Add(new Cells.CylindricalWithGuard().Initialize(Id));
            TestCellsManager.TestCells[this].Add(new Cells.CylindricalWithoutGuard().Initialize(Id));
        }
    }
}
