using System;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     A Disk of a solid or liquid
    /// </summary>
    public class DiskWithGuard : DiskWithGuardBase<DiskWithGuardSettings>
    {
        /// <summary>
        ///     The key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources
        /// </summary>
        public static new string ImageKey { get; } = "TestCell." + typeof(DiskWithGuardSettings).Name;

        /// <summary>
        ///     The key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources in
        ///     inverted colors
        /// </summary>
        public static new string InvertedImageKey { get; } = ImageKey + ".Inverted";

        /// <summary>
        ///     The key to use when looking up the formula for calculating the vacuum capacitance for this test cell in the
        ///     resources
        /// </summary>
        public static new string FormulaKey { get; } = ImageKey + ".Formula";

        /// <summary>
        /// This id identifies the guarded disk cell and must stay fixed for stored selections.
        /// </summary>
        private static readonly Guid TestCellPluginId = new Guid("47F1E17D-A087-4266-84F5-111C44A3D98D");

        /// <summary>
        ///     The globally unique Id of this plugin
        /// </summary>
        public new static Guid PluginId => TestCellPluginId;

        #region Overrides of TestCellBase<DiskWithGuardSettings>

        /// <summary>
        ///     Indicates whether this Disk is has a guard-ring around the sample
        /// </summary>
        public override bool HasGuardRing { get; } = true;

        /// <summary>
        ///     Indicates whether the sample that gets measured is coated with a conductive material like
        ///     e.g. gold or platin
        /// </summary>
        public override bool IsCoated { get; } = false;

        /// <summary>
        ///     The unique id of this test-cell
        /// </summary>
        public override Guid Id => TestCellPluginId;

        /// <summary>
        ///     The name of this test-cell
        /// </summary>
        public override string Name => ControlLabels.TestCellTypeDiskElectrodeWithGuardRing;

        /// <summary>
        ///     A short description of this test-cell
        /// </summary>
        public override string Description => string.Empty;

        /// <summary>
        ///     Creates a new instance of <see cref="DiskWithGuard" />
        /// </summary>
        public DiskWithGuard()
        {
        }

        /// <summary>
        ///     Creates a new instance of <see cref="DiskWithGuard" />
        /// </summary>
        public DiskWithGuard(Guid testCellGroup, DiskWithGuardSettings settings)
        {
            // Settings are assigned before UpdateSettings so that the update works on the supplied
            // instance.
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        /// <summary>
        ///     Calculates the vacuum-capacitance in Farad for a sample-part of given thickness in meter. Returns null if any of the
        ///     needed parameters are missing.
        /// </summary>
        /// <param name="sampleThickness">The samples thickness in meter</param>
        /// <returns>The capacity in Farad</returns>
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            // GuardGap is also required because Area from DiskWithGuardBase adds it to the
            // diameter. Any missing input gives null.
            return Settings.ElectrodeCoatingDiameter == null || Settings.GuardGap == null || sampleThickness == null
                ? (double?)null
                : Epsilon0 * Area / sampleThickness.Value;
        }

        /// <summary>
        ///     Initializes this <see cref="ITestCellSettings" /> instance from the provided <paramref name="file" />; Call this
        ///     only once, preferable right after creating the instance!
        /// </summary>
        /// <param name="file">The file from which to initialize the settings</param>
        public override bool InitializeFile(IFileContainer file)
        {
            // The settings file is loaded or created for the guarded settings type, so it is kept
            // separate from the other cells' files.
            Settings = file.GetOrCreateFile<DiskWithGuardSettings>();
            UpdateSettings();
            return true;
        }

        /// <summary>
        ///     Create sensible defaults based on this test-cell
        /// </summary>
        /// <returns></returns>
        protected override DiskWithGuardSettings CalculateSettings()
        {
            // Existing settings are kept, and base defaults are used only when none have been
            // assigned yet.
            return Settings ?? base.CalculateSettings();
        }

        #endregion Overrides of TestCellBase<DiskWithGuardSettings>

        /// <summary>
        ///     Creates the key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources
        /// </summary>
        /// <param name="inverted">
        ///     True if the requested drawing should have inverted colors compared to the one with the
        ///     <paramref name="inverted" />-flag <c>false</c>
        /// </param>
        /// <returns>The key to use when looking up the drawing</returns>
        protected override string ConvertDrawingImageKey(bool inverted) => inverted ? InvertedImageKey : ImageKey;

        /// <summary>
        ///     Creates the key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources
        /// </summary>
        /// <returns>The key to use when looking up the drawing</returns>
        protected override string ConvertFormulaKey() => FormulaKey;
    }
}
