using System;
using System.Collections.Generic;
using System.Windows.Media;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     A Disk of a solid or liquid, with optional or guard-ring and coating
    /// </summary>
    /// <typeparam name="T">The specific type of the used settings for this test-cell</typeparam>
    public abstract class DiskWithGuardBase<T> : TestCellBase<T> where T : class, IDiskWithGuardTestCellSettings, new()
    {
        /// <summary>
        ///     Creates the key to use when looking up the drawing (like an image used by the test-cell-selector) in the resources
        /// </summary>
        /// <param name="inverted">
        ///     True if the requested drawing should have inverted colors compared to the one with the
        ///     <paramref name="inverted" />-flag <c>false</c>
        /// </param>
        /// <returns>The key to use when looking up the drawing</returns>
        protected abstract string ConvertDrawingImageKey(bool inverted);

        /// <summary>
        ///     Creates the key to use when looking up the formula for calculating the vacuum capacitance for this test cell in the
        ///     resources
        /// </summary>
        /// <returns>The key to use when looking up</returns>
        protected abstract string ConvertFormulaKey();

        #region Overrides of TestCellBase<T>

        /// <summary>
        ///     The image for this test-cell
        /// </summary>
        public override DrawingImage Image => (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ConvertDrawingImageKey(false));

        /// <summary>
        ///     The image for this test-cell in inverted colors
        /// </summary>
        public override DrawingImage ImageInverted => (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ConvertDrawingImageKey(true));

        /// <summary>
        ///     Calculates the area of this test-cell using the values provided in the <see cref="DiskWithGuardSettings" />.
        /// </summary>
        public override double? Area => Settings.ElectrodeCoatingDiameter == null || Settings.GuardGap == null ? (double?)null : 0.25 * Math.PI * Math.Pow(Settings.ElectrodeCoatingDiameter.Value + Settings.GuardGap.Value, 2);

        /// <summary>
        ///     Indicates whether this Disk has a guard-ring around the sample
        /// </summary>
        public override bool HasGuardRing { get; } = true;

        /// <summary>
        ///     Gets the formula(s) to calculate the vacuum-capacitance in the key to look up in the application's resources
        /// </summary>
        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>(new[]
        {
            @"c_{0}=\varepsilon_{0}\cdot \frac{A}{h};\thinspace \varepsilon_{0}= 8.8541878128\cdot 10^{-12}\frac{As}{Vm}", @"A=\frac{\pi}{4}\cdot \left ( d + g\right)^{2}"
        });

        /// <summary>
        ///     Gets a <see cref="Uri" /> to the image-resource containing the image of the connection diagram
        /// </summary>
        public override Uri ConnectionDiagram { get; } = new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DiskElectrodes_with_GuardRing.png", UriKind.RelativeOrAbsolute);

        #endregion Overrides of TestCellBase<T>
    }
}
