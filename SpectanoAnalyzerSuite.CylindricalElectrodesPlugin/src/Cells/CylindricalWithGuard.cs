/*
 * Describes the cylindrical test cell with a guard ring: its fixed identity, display images,
 * connection diagram and vacuum capacitance formula. Settings come either from the constructor or
 * from InitializeFile, and each path assigns Settings before calling UpdateSettings.
 * CalculateVacuumCapacity reads electrode length, guard gap and both diameters from those settings
 * and returns null until all four are set.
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

    public class CylindricalWithGuard : TestCellBase<CylindricalWithGuardSettings>
    {
        private static readonly Guid TestCellPluginId = new Guid("E25CC3DB-6FE6-42B4-8D74-8E2DDC3BC4F3");

        public override bool HasGuardRing { get; } = true;

        /// <summary>
        /// Never assigned, so it stays false.
        /// </summary>
        public override bool IsCoated { get; }

        public override string Name => ControlLabels.TestCellTypeCylindricalElectrodeWithGuardRing;

        public override string Description => string.Empty;

        /// <summary>
        /// default for double? is null, so this cell reports no area.
        /// </summary>
        public override double? Area => default;

        public override Guid Id => TestCellPluginId;

        /// <summary>
        /// Resolved once per instance; if there is no running app or main window, or the resource
        /// key is missing, the image is null.
        /// </summary>
        public override DrawingImage Image { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource("TestCell.CylindricalWithGuard");
        public override DrawingImage ImageInverted { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource("TestCell.CylindricalWithGuard.Inverted");

        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>() { @"c_{0}=\varepsilon _{0}\cdot \frac{2\pi \cdot \left ( l+g \right )}{\ln \left ( d_2/d_1 \right )};\thinspace \varepsilon_{0}= 8.8541878128\cdot 10^{-12}\frac{As}{Vm}" };
        public override Uri ConnectionDiagram { get; } = new Uri(@"/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_CylindricalElectrodes_with_GuardRing.png", UriKind.RelativeOrAbsolute);

        public CylindricalWithGuard()
        { }

        public CylindricalWithGuard(Guid testCellGroup, CylindricalWithGuardSettings settings)
        {
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        /// <summary>
        /// According to c_0=\varepsilon_0\cdot\frac{2\pi\cdot (l+g)}{ln(\frac{d_2}{d_1})};\ \varepsilon_0=8.8541878128\cdot10^{-12}\frac{As}{Vm}
        /// </summary>
        /// <param name="sampleThickness">unused</param>
        /// <returns>vacuum capacity</returns>
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            if (Settings.ElectrodeLength == null || Settings.GuardGap == null || Settings.OuterSampleDiameter == null ||
                Settings.InnerSampleDiameter == null)
            {
                return null;
            }

            // Epsilon0 is 8.854e-12, a rounded form of the 8.8541878128e-12 shown in the formula.

            var l = 2 * Math.PI * (Settings.ElectrodeLength + Settings.GuardGap);
            // Natural log of d2/d1; for d2 0.03 and d1 0.02 this is ln 1.5, about 0.405.
            var dFactor = Math.Log(Settings.OuterSampleDiameter.Value / Settings.InnerSampleDiameter.Value);
            var capacity = l / dFactor;

            // Example: l 0.04 and g 0.001 give 2π·0.041 ≈ 0.2576, which divided by 0.405 is ≈
            // 0.635 and times Epsilon0 is ≈ 5.63e-12 F.
            return capacity * Epsilon0;
        }

        /// <summary>
        /// Loads or creates the settings file in the container, then refreshes the cell from it;
        /// the result is always true.
        /// </summary>
        public override bool InitializeFile(IFileContainer file)
        {
            Settings = file.GetOrCreateFile<CylindricalWithGuardSettings>();
            UpdateSettings();
            return true;
        }

        protected override CylindricalWithGuardSettings CalculateSettings() => Settings ?? base.CalculateSettings();
    }
}
