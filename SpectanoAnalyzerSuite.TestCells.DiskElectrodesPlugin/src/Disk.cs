using System;
using System.Collections.Generic;
using System.Windows.Media;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     A Disk of a solid or liquid
    /// </summary>
    public class Disk : TestCellBase<DiskSettings>
    {
        /// <summary>
        /// This id identifies the plain disk cell and must stay fixed so stored selections still
        /// resolve to this cell type.
        /// </summary>
        private static readonly Guid TestCellPluginId = new Guid("DB1AA811-B362-42D3-BB73-233E833BF153");

        /// <summary>
        ///     The globally unique Id of this plugin
        /// </summary>
        public new static Guid PluginId => TestCellPluginId;

        #region Overrides of TestCellBase<DiskSettings>

        /// <summary>
        ///     Indicates whether this Disk is has a guard-ring around the sample
        /// </summary>
        public override bool HasGuardRing { get; } = false;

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
        public override string Name => ControlLabels.TestCellTypeDiskElectrode;

        /// <summary>
        ///     A short description of this test-cell
        /// </summary>
        public override string Description => string.Empty;

        /// <summary>
        ///     Gets a <see cref="Uri" /> to the image-resource containing the image of the connection diagram
        /// </summary>
        public override Uri ConnectionDiagram => new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DiskElectrodes_without_GuardRing.png", UriKind.RelativeOrAbsolute);

        /// <summary>
        ///     Calculates the area of this test-cell using the values provided in the <see cref="DiskSettings" />.
        /// </summary>
        public override double? Area => Settings.ElectrodeCoatingDiameter == null ? (double?)null : 0.25 * Math.PI * Math.Pow(Settings.ElectrodeCoatingDiameter.Value, 2);

        /// <summary>
        ///     The image for this test-cell
        /// </summary>
        public override DrawingImage Image { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ImageKey);

        /// <summary>
        ///     The image for this test-cell in inverted colors
        /// </summary>
        public override DrawingImage ImageInverted { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(InvertedImageKey);

        /// <summary>
        ///     Gets the formula(s) to calculate the vacuum-capacitance in the key to look up in the application's resources
        /// </summary>
        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>(new[]
        {
            @"c_{0}=\varepsilon_{0}\cdot \frac{\pi}{4}\cdot \frac{d^{2}}{h};\thinspace \varepsilon_{0}= 8.8541878128\cdot 10^{-12}\frac{As}{Vm}"
        });

        /// <summary>
        ///     Creates a new instance of <see cref="Disk" />
        /// </summary>
        public Disk()
        {
        }

        /// <summary>
        ///     Creates a new instance of <see cref="Disk" />
        /// </summary>
        public Disk(Guid testCellGroup, DiskSettings settings)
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
            // The diameter is checked here as well as inside Area, so a missing diameter or
            // thickness gives null rather than a failure. For example, d = 0.05 m gives A = 0.25 *
            // pi * 0.0025, about 1.963e-3 m^2, and with h = 0.001 m, C0 = 8.854e-12 * 1.963e-3 /
            // 0.001, about 1.74e-11 F. A thickness of zero is not checked and divides by zero.
            return Settings.ElectrodeCoatingDiameter == null || sampleThickness == null ? (double?)null : Epsilon0 * Area / sampleThickness.Value;
        }

        /// <summary>
        ///     Initializes this <see cref="ITestCellSettings" /> instance from the provided <paramref name="file" />; Call this
        ///     only once, preferable right after creating the instance!
        /// </summary>
        /// <param name="file">The file from which to initialize the settings</param>
        public override bool InitializeFile(IFileContainer file)
        {
            // The settings file is loaded or created under this type's name, so each cell type
            // keeps its own stored values.
            Settings = file.GetOrCreateFile<DiskSettings>();
            UpdateSettings();
            return true;
        }

        /// <summary>
        ///     Create sensible defaults based on this test-cell
        /// </summary>
        /// <returns></returns>
        protected override DiskSettings CalculateSettings()
        {
            // Existing settings are kept, and base defaults are used only when none have been
            // assigned yet.
            return Settings ?? base.CalculateSettings();
        }

        #endregion Overrides of TestCellBase<DiskSettings>

        /// <summary>
        ///     The key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources
        /// </summary>
        public static string ImageKey { get; } = "TestCell." + typeof(DiskSettings).Name;

        /// <summary>
        ///     The key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources in
        ///     inverted colors
        /// </summary>
        public static string InvertedImageKey { get; } = "TestCell." + typeof(DiskSettings).Name + ".Inverted";
    }
}
