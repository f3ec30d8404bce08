using System;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     A disk with a coating
    /// </summary>
    public class DiskWithGuardAndCoating : DiskWithGuardBase<DiskWithGuardAndCoatingSettings>
    {
        /// <summary>
        ///     The key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources
        /// </summary>
        public static new string ImageKey { get; } = "TestCell." + typeof(DiskWithGuardAndCoatingSettings).Name;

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
        /// This id identifies the guarded and coated cell and must stay fixed for stored
        /// selections.
        /// </summary>
        private static readonly Guid TestCellPluginId = new Guid("38315AB5-11F2-44B6-9190-7216411B400C");

        /// <summary>
        ///     The globally unique Id of this plugin
        /// </summary>
        public new static Guid PluginId => TestCellPluginId;

        #region Overrides of DiskWithGuardBase<DiskWithGuardAndCoatingSettings>

        /// <summary>
        ///     Indicates whether the sample that gets measured is coated with a conductive material like
        ///     e.g. gold or platin
        /// </summary>
        public override bool IsCoated { get; } = true;

        /// <summary>
        ///     The unique id of this test-cell
        /// </summary>
        public override Guid Id => TestCellPluginId;

        /// <summary>
        ///     The name of this test-cell
        /// </summary>
        public override string Name => ControlLabels.TestCellTypeDiskElectrodeWithGuardRingAndCoating;

        /// <summary>
        ///     A short description of this test-cell
        /// </summary>
        public override string Description => string.Empty;

        /// <summary>
        ///     Creates a new instance of <see cref="DiskWithGuardAndCoating" />
        /// </summary>
        public DiskWithGuardAndCoating()
        {
        }

        /// <summary>
        ///     Creates a new instance of <see cref="DiskWithGuardAndCoating" />
        /// </summary>
        public DiskWithGuardAndCoating(Guid testCellGroup, DiskWithGuardAndCoatingSettings settings)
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
            // This is the same calculation as the guarded disk. Area adds the gap, for example
            // (0.05 + 0.001)^2 * pi/4, about 2.043e-3 m^2.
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
            // The settings file is loaded or created for the guarded and coated settings type, so
            // its values stay separate.
            Settings = file.GetOrCreateFile<DiskWithGuardAndCoatingSettings>();
            UpdateSettings();
            return true;
        }

        /// <summary>
        ///     Create sensible defaults based on this test-cell
        /// </summary>
        /// <returns></returns>
        protected override DiskWithGuardAndCoatingSettings CalculateSettings()
        {
            // Existing settings are kept, and base defaults are used only when none have been
            // assigned yet.
            return Settings ?? base.CalculateSettings();
        }

        #endregion Overrides of DiskWithGuardBase<DiskWithGuardAndCoatingSettings>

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
