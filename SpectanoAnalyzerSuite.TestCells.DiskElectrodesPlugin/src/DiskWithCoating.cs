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
    ///     A disk with a coating
    /// </summary>
    public class DiskWithCoating : TestCellBase<DiskWithCoatingSettings>
    {
        /// <summary>
        ///     The key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources
        /// </summary>
        public static string ImageKey { get; } = "TestCell." + typeof(DiskWithCoatingSettings).Name;

        /// <summary>
        ///     The key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources in
        ///     inverted colors
        /// </summary>
        public static string InvertedImageKey { get; } = ImageKey + ".Inverted";

        /// <summary>
        ///     The key to use when looking up the formula for calculating the vacuum capacitance for this test cell in the
        ///     resources
        /// </summary>
        public static string FormulaKey { get; } = ImageKey + ".Formula";

        #region Overrides of TestCellBase<DiskWithCoatingSettings>

        /// <summary>
        ///     The name of this test-cell
        /// </summary>
        public override string Name => ControlLabels.TestCellTypeDiskElectrodeWithCoating;

        /// <summary>
        /// This per-instance id identifies the coated disk cell and must stay fixed so stored
        /// selections resolve to this type.
        /// </summary>
        private readonly Guid testCellPluginId = new Guid("4D0AB3C4-BBE4-4C7B-91AB-801E43C35808");
        /// <summary>
        ///     A short description of this test-cell
        /// </summary>
        public override string Description { get; } = string.Empty;

        /// <summary>
        ///     The image for this test-cell
        /// </summary>
        public override DrawingImage Image { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ImageKey);

        /// <summary>
        ///     The image for this test-cell in inverted colors
        /// </summary>
        public override DrawingImage ImageInverted { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(InvertedImageKey);

        /// <summary>
        ///     Gets a <see cref="Uri" /> to the image-resource containing the image of the connection diagram
        /// </summary>
        public override Uri ConnectionDiagram { get; } = new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DiskElectrodes_without_GuardRing.png", UriKind.RelativeOrAbsolute);

        /// <summary>
        ///     Indicates whether the sample that gets measured is coated with a conductive material like
        ///     e.g. gold or platin
        /// </summary>
        public override bool IsCoated { get; } = true;

        /// <summary>
        ///     Gets the formula(s) to calculate the vacuum-capacitance in the key to look up in the application's resources
        /// </summary>
        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>(new[]
        {
            @"c_{0}=\varepsilon_{0}\cdot \frac{\pi}{4}\cdot \frac{d^{2}}{h};\thinspace \varepsilon_{0}= 8.8541878128\cdot 10^{-12}\frac{As}{Vm}"
        });

        /// <summary>
        ///     Creates a new instance of <see cref="DiskWithCoating" />
        /// </summary>
        public DiskWithCoating()
        {
        }

        /// <summary>
        ///     Creates a new instance of <see cref="DiskWithCoating" />
        /// </summary>
        public DiskWithCoating(Guid testCellGroup, DiskWithCoatingSettings settings)
        {
            // Settings are assigned before UpdateSettings so that the update works on the supplied
            // instance.
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        /// <summary>
        ///     The globally unique Id of this plugin
        /// </summary>
        public override Guid Id => testCellPluginId;

        /// <summary>
        ///     Indicates whether this Disk has a guard-ring around the sample
        /// </summary>
        public override bool HasGuardRing { get; }

        /// <summary>
        ///     Calculates the area of this test-cell using the values provided in the <see cref="DiskSettings" />.
        /// </summary>
        public override double? Area
        {
            // The area uses the full coated diameter with no guard gap: A = pi/4 * d^2. For
            // example, d = 0.04 m gives about 1.257e-3 m^2.
            get { return Settings.ElectrodeCoatingDiameter == null ? (double?)null : 0.25 * Math.PI * Math.Pow(Settings.ElectrodeCoatingDiameter.Value, 2); }
        }

        /// <summary>
        ///     Calculates the vacuum-capacitance in Farad for a sample-part of given thickness in meter. Returns null if any of the
        ///     needed parameters are missing.
        /// </summary>
        /// <param name="sampleThickness">The samples thickness in meter</param>
        /// <returns>The capacity in Farad</returns>
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            // This returns null when the diameter or thickness is missing. A zero thickness is not
            // caught here.
            return Settings.ElectrodeCoatingDiameter == null || sampleThickness == null ? (double?)null : Epsilon0 * Area / sampleThickness.Value;
        }

        /// <summary>
        ///     Initializes this <see cref="ITestCellSettings" /> instance from the provided <paramref name="file" />; Call this
        ///     only once, preferable right after creating the instance!
        /// </summary>
        /// <param name="file">The file from which to initialize the settings</param>
        public override bool InitializeFile(IFileContainer file)
        {
            // The settings file is loaded or created for the coated settings type, so it is kept
            // separate from the plain disk file.
            Settings = file.GetOrCreateFile<DiskWithCoatingSettings>();
            UpdateSettings();
            return true;
        }

        /// <summary>
        ///     Create sensible defaults based on this test-cell
        /// </summary>
        /// <returns></returns>
        protected override DiskWithCoatingSettings CalculateSettings()
        {
            // Existing settings are kept, and base defaults are used only when none have been
            // assigned yet.
            return Settings ?? base.CalculateSettings();
        }
    }
    #endregion Overrides of TestCellBase<DiskWithCoatingSettings>
}
