namespace SpectanoAnalyzerSuite.Dsh100Electrodes.Cells
{
    using System;

    using System.Collections.Generic;

    using System.Windows.Media;

    using Common;

    using ResourceLibrary;

    using TestCells.Common;
    using TestCells.Common.Enumerations;

    /// <summary>
    /// Shared base for both DSH100 cells. T supplies the electrode diameter and guard gap, and its
    /// type name also forms the image resource keys.
    /// </summary>
    public abstract class Dsh100Base<T> : TestCellBase<T> where T : class, IDsh100Settings, new()
    {
        #region P R O P E R T I E S
        /// <summary>
        /// Gets the img key.
        /// </summary>
        /// <value>
        /// The img key.
        /// </value>
        public static string ImageKey => "TestCell." + typeof(T).Name;

        /// <summary>
        /// Gets the inverted img key.
        /// </summary>
        /// <value>
        /// The inverted img key.
        /// </value>
        public static string InvertedImageKey => "TestCell." + typeof(T).Name + ".Inverted";



        /// <summary>
        /// Gets the formula for calculating vacuum capacitance.
        /// </summary>
        /// <value>
        /// The formula.
        /// </value>
        public override List<string> FormulaForCalculatingVacuumCapacitance =>
            new List<string> { @"c_{0}=\varepsilon_{0}\cdot \frac{A}{h}; \thinspace \varepsilon_{0}= 8.8541878128 \cdot 10^{-12}\frac{As}{Vm}", @"\color{black}{d=0.049m; \thinspace g=0.001m}", "A=\\frac{\\pi}{4}\\cdot \\left ( d + g\\right)^{2}=0.001963m^2" };

        /// <summary>
        /// Gets the connection diagram.
        /// </summary>
        /// <value>
        /// The connection diagram.
        /// </value>
        public override Uri ConnectionDiagram { get; } = new Uri(@"/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DSH100.png", UriKind.RelativeOrAbsolute);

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
        /// The image.
        /// </summary>
        public override DrawingImage Image => (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ImageKey);

        /// <summary>
        /// Gets the inverted image.
        /// </summary>
        public override DrawingImage ImageInverted => (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(InvertedImageKey);

        /// <summary>
        /// Gets the area of the electrode.
        /// </summary>
        public override double? Area
        {
            get
            {
                // Both values are nullable settings, so the area is null whenever either one is
                // unset.
                if (!Settings.ElectrodeCoatingDiameter.HasValue || !Settings.GuardGap.HasValue)
                {
                    return null;
                }

                // The effective electrode diameter is the electrode diameter plus one guard gap.
                // With the defaults, d = 0.049 m and g = 0.001 m, this gives pi/4 * 0.05^2 =
                // 0.001963 m^2, the same value as the formula text.
                return System.Math.PI / 4 * System.Math.Pow(Settings.ElectrodeCoatingDiameter.Value + Settings.GuardGap.Value, 2);
            }
        }

        #endregion
    }
}
