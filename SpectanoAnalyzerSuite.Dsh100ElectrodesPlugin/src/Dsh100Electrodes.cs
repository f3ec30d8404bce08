namespace SpectanoAnalyzerSuite.Dsh100Electrodes
{
    using System;
    #region R E F E R E N C E S

    using System.Collections.Generic;

    using Common;

    using Common.Plugins.Interfaces;

    using SolbeLor.Tools.PluginManagement.Interfaces;

    using TestCells.Common;

    using ResourceLibrary;

    using Cells;

    using Common.Interfaces;

    using Common.Helper;

    #endregion R E F E R E N C E S

    /// <summary>
    /// The DSH100 electrodes plugin.
    /// </summary>
    [TestCellPlugin]
    public class Dsh100Electrodes : TestCellsPluginBase, ITestCellPlugin
    {
        #region F I E L D S

        /// <summary>
        /// The plugin identifier
        /// </summary>
        private static readonly Guid Dsh100ElectrodesPluginId = CommonDefinitions.Dsh100ElectrodesPluginId;

        /// <summary>
        /// Gets the plugin identifier.
        /// </summary>
        /// <value>
        /// The plugin identifier.
        /// </value>
        public static Guid PluginId => Dsh100ElectrodesPluginId;

        #endregion F I E L D S


        #region P R O P E R T I E S

        /// <summary>
        /// Gets the unique plugin identifier.
        /// </summary>
        /// <value>
        /// The unique plugin identifier.
        /// </value>
        public Guid Id => Dsh100ElectrodesPluginId;

        /// <summary>
        /// Gets the author/writer.
        /// </summary>
        /// <value>
        /// The author.
        /// </value>
        public string Author => CommonMessages.SolbeLor;

        /// <summary>
        /// Gets the author/writers email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string AuthorEmail => CommonMessages.SolbeLorEMail;

        /// <summary>
        /// Gets the URL which will be opened clicking on the author link.
        /// </summary>
        /// <value>
        /// The URL of the authors homepage.
        /// </value>
        public string AuthorUrl => CommonMessages.SolbeLorUrl;

        /// <summary>
        /// Gets the plugin name.
        /// </summary>
        /// <value>
        /// The plugin name.
        /// </value>
        public string Name => ControlLabels.TestCellTypeDsh100Electrodes;

        /// <summary>
        /// Gets the plugin description.
        /// </summary>
        /// <value>
        /// The plugin description.
        /// </value>
        public string Description => string.Empty;

        /// <summary>
        /// Gets the plugin icon key.
        /// </summary>
        /// <value>
        /// The plugin icon key.
        /// </value>
        public string IconKey => "Icons.Lab";

        /// <summary>
        /// Gets a list with plugin guids containing all plugins this plugin depends on.
        /// </summary>
        public List<Guid> DependingOnPlugins => new List<Guid>();

        /// <summary>
        /// Defines if guard rings shall be per default enabled.
        /// </summary>
        /// <returns></returns>
        public bool DefaultValueGuardRings => SupportsGuardRings;

        /// <summary>
        /// Defines if coating shall be per default enabled.
        /// </summary>
        /// <returns></returns>
        public bool DefaultValueCoating => false;

        #endregion

        #region Public Script Interface Members

        /// <summary>
        /// Gets a value indicating whether plugins supports coating.
        /// </summary>
        public bool SupportsCoating { get; } = true;

        /// <summary>
        /// Gets a value indicating whether plugins supports guard rings.
        /// </summary>
        public bool SupportsGuardRings { get; } = true;

        /// <summary>
        /// Gets a value indicating whether plugins support guard rings as readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [supports guard rings readonly]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsGuardRingsReadOnly { get; } = true;

        /// <summary>
        /// Gets a value indicating whether the plugin allows multiple measurements per object for reference.
        /// </summary>
        public bool AllowMultipleReferenceMeasurements { get; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Dsh100Electrodes"/> class.
        /// </summary>
        public Dsh100Electrodes()
        {

        }

        #endregion


        #region M E T H O D S

        /// <summary>
        /// Called when the global data manager is ready.
        /// </summary>
        protected override void GlobalDataManager_Ready()
        {
            // Lets the base class finish its own ready handling before this plugin registers its
            // test cells.
            base.GlobalDataManager_Ready();

            // The entry for this plugin is created only when it is missing, so the two cells below
            // are appended to any list that is already there.
            if (!TestCellsManager.TestCells.ContainsKey(this))
            {
                // Starts an empty list that the two test cells below are added to.
                TestCellsManager.TestCells.Add(this, new List<ITestCell<ITestCellSettings>>());
            }

            // The coated cell is added before the plain one, so it comes first in this plugin's
            // list. Both are initialized with the plugin Id to tie them to this plugin.
            TestCellsManager.TestCells[this].Add(new Dsh100WithCoating().Initialize(Id));
            // No duplicate check is made here, so every call adds another pair of cells to the
            // list.
            TestCellsManager.TestCells[this].Add(new Dsh100().Initialize(Id));
        }
        #endregion


        #region P L U G I N   M E T H O D S

        /// <summary>
        /// Initialize the plugin from external
        /// </summary>
        /// <param name="app">The app.</param>
        System.Threading.Tasks.Task<bool> IPlugin<ISpectanoApp>.InitializeAsync(ISpectanoApp app)
        {
            // The interface members are implemented explicitly and pass straight through to the
            // base class, so calls made through the interface and calls made on the class do the
            // same thing.
            return base.InitializeAsync(app);
        }
        System.Threading.Tasks.Task<bool> IPlugin.InstallAsync()
        {
            return base.InstallAsync();
        }

        /// <summary>
        /// The previously installed version is passed on unchanged, so the base class decides what
        /// to migrate.
        /// </summary>
        System.Threading.Tasks.Task<bool> IPlugin.UpdateAsync(SolbeLor.Tools.PluginManagement.Helper.PluginVersion baseVersion)
        {
            return base.UpdateAsync(baseVersion);
        }

        System.Threading.Tasks.Task<bool> IPlugin.UninstallAsync()
        {
            return base.UninstallAsync();
        }


        #endregion P L U G I N   M E T H O D S
    }
}
