/*
 * Describes the cylindrical test cell without a guard ring; it mirrors the guarded cell but leaves
 * out the guard gap. Settings arrive through the constructor or InitializeFile, and each path
 * assigns Settings before UpdateSettings runs. CalculateVacuumCapacity uses only electrode length
 * and the two diameters, computing 2π·l/ln(d2/d1) times Epsilon0.
 */
namespace SpectanoAnalyzerSuite.CylindricalElectrodes.Cells
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using Common;
    using SolbeLor.Tools.FileManagement.Interfaces;
    using ResourceLibrary;
    using TestCells.Common;

    public class CylindricalWithoutGuard : TestCellBase<CylindricalWithoutGuardSettings>
    {
        private static readonly Guid TestCellId = new Guid("EAE680CE-A6F5-4198-B0C3-A92F90E43210");

        /// <summary>
        /// Fixed at false, although the plugin as a whole reports guard ring support.
        /// </summary>
        public override bool HasGuardRing => false;

        public override bool IsCoated { get; }

        public override string Name => ControlLabels.TestCellTypeCylindricalElectrode;

        public override string Description => string.Empty;

        public override double? Area => default;

        public override Guid Id => TestCellId;

        public override DrawingImage Image { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource("TestCell.CylindricalWithoutGuard");
        public override DrawingImage ImageInverted { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource("TestCell.CylindricalWithoutGuard.Inverted");

        public override Uri ConnectionDiagram { get; } = new Uri(@"/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_CylindricalElectrodes_without_GuardRing.png", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// LaTeX text for display; it has no g term, which matches the calculation below.
        /// </summary>
        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>() { @"c_{0}=\varepsilon _{0}\cdot \frac{2\pi \cdot l}{\ln \left ( d_2/d_1 \right )};\thinspace \varepsilon_{0}= 8.8541878128\cdot 10^{-12}\frac{As}{Vm}" };

        public CylindricalWithoutGuard()
        {
        }

        public CylindricalWithoutGuard(Guid testCellGroup, CylindricalWithoutGuardSettings settings)
        {
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        /// <summary>
        /// According to c_0=\varepsilon_0\cdot\frac{2\pi\cdot l}{ln(\frac{d_2}{d_1})};\ \varepsilon_0=8.8541878128\cdot10^{-12}\frac{As}{Vm}
        /// </summary>
        /// <param name="sampleThickness">unused</param>
        /// <returns>vacuum capacity</returns>
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            // Only the diameters are checked here; a null ElectrodeLength still yields null,
            // because the lifted arithmetic on l stays null through to the return.
            if (Settings.OuterSampleDiameter != null && Settings.InnerSampleDiameter != null)
            {
                // Epsilon0 is 8.854e-12, a rounded form of the 8.8541878128e-12 shown in the formula.

                var l = 2 * Math.PI * Settings.ElectrodeLength;
                // Equal diameters give ln 1 = 0, so the division below yields infinity; an inner
                // diameter above the outer one gives a negative log and so a negative result.
                var dFactor = Math.Log(Settings.OuterSampleDiameter.Value / Settings.InnerSampleDiameter.Value);
                var capacity = l / dFactor;

                // Example: l 0.04, d2 0.03 and d1 0.02 give 2π·0.04 ≈ 0.2513, which divided by ln
                // 1.5 ≈ 0.405 is ≈ 0.620 and times Epsilon0 is ≈ 5.49e-12 F.
                return capacity * Epsilon0;
            }

            return null;
        }

        public override bool InitializeFile(IFileContainer file)
        {
            Settings = file.GetOrCreateFile<CylindricalWithoutGuardSettings>();
            UpdateSettings();
            return true;
        }

        protected override CylindricalWithoutGuardSettings CalculateSettings() => Settings ?? base.CalculateSettings();
    }
}
