namespace SpectanoAnalyzerSuite.Dsh100Electrodes.Cells
{
    using System;

    using SolbeLor.Tools.FileManagement.Interfaces;

    using ResourceLibrary;

    /// <summary>
    /// A DSH100 TestCell with coating.
    /// </summary>
    public class Dsh100WithCoating : Dsh100Base<Dsh100WithCoatingSettings>
    {
        #region F I E L D S

        /// <summary>
        /// The plugin identifier
        /// </summary>
        private static readonly Guid TestCellPluginId = new Guid("325F3C66-4DEC-4850-B3FC-E7F2C1EB7530");

        /// <summary>
        /// Gets the plugin identifier.
        /// </summary>
        /// <value>
        /// The plugin identifier.
        /// </value>
        public static Guid PluginId => TestCellPluginId;

        #endregion

        #region P R O P E R T I E S

        /// <summary>
        /// Gets a globally/plugin unique id.
        /// </summary>
        public override Guid Id => TestCellPluginId;

        /// <summary>
        /// The name of the test cell.
        /// </summary>
        public override string Name => ControlLabels.TestCellTypeDsh100Electrodes;

        /// <summary>
        /// Gets the description of the test cell.
        /// </summary>
        /// <value> The description. </value>
        public override string Description => string.Empty;

        /// <summary>
        /// Gets a value indicating whether this instance has guard ring.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has guard ring; otherwise, <c>false</c>.
        /// </value>
        public override bool HasGuardRing { get; } = true;

        /// <summary>
        /// Gets a value indicating whether this instance is coated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is coated; otherwise, <c>false</c>.
        /// </value>
        public override bool IsCoated { get; } = true;

        #endregion

        #region M E T H O D S

        /// <summary>
        /// Initializes a new instance of the <see cref="Dsh100WithCoating"/> class.
        /// </summary>
        public Dsh100WithCoating()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dsh100WithCoating"/> class.
        /// </summary>
        /// <param name="testCellGroup">The test cell group.</param>
        /// <param name="settings">The settings.</param>
        public Dsh100WithCoating(Guid testCellGroup, Dsh100WithCoatingSettings settings)
        {
            // The group and settings are assigned before UpdateSettings runs, because that step
            // works on the assigned settings.
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        /// <summary>
        /// Calculates the vacuum capacity.
        /// </summary>
        /// <param name="sampleThickness">The sample thickness.</param>
        /// <returns></returns>
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            // Returns null as soon as any input is missing. A zero sample thickness gets past this
            // check, and the division below then gives infinity.
            if (!Settings.ElectrodeCoatingDiameter.HasValue || !Settings.GuardGap.HasValue || !sampleThickness.HasValue)
            {
                return null;
            }

            // This uses a shorter epsilon0 than the formula text shows, so results differ from
            // that text in the fifth significant digit.
            const double epsilon0 = 8.854E-12;
            // Area is nullable and the product stays null whenever Area is null, so this second
            // check is still needed.
            var capacity = epsilon0 * Area;
            if (!capacity.HasValue)
            {
                return null;
            }

            // C0 = eps0*A/h. For example, with A = 0.001963 m^2 and h = 0.001 m, C0 is about
            // 1.738e-11 F, or 17.4 pF.
            return capacity.Value / sampleThickness.Value;
        }

        /// <summary>
        /// Initializes the file content.
        /// </summary>
        /// <param name="file">The file.</param>
        public override bool InitializeFile(IFileContainer file)
        {
            // The settings come from the file container's stored settings file, which
            // GetOrCreateFile provides for this type.
            Settings = file.GetOrCreateFile<Dsh100WithCoatingSettings>();
            UpdateSettings();

            return true;
        }

        /// <summary>
        /// Calculates the TestCell settings.
        /// </summary>
        protected override Dsh100WithCoatingSettings CalculateSettings()
        {
            // Existing settings are kept, and the base class computes settings only when none are
            // assigned yet.
            return Settings ?? base.CalculateSettings();
        }

        #endregion
    }
}
