/*
 * Describes a test cell with no fixed geometry: it reports no area, no vacuum capacitance and an
 * empty formula list, and carries only a settings object. Settings arrive through the constructor
 * or through InitializeFile, which reads them from a file container; both paths then call
 * UpdateSettings. CalculateSettings returns those stored settings and falls back to the base
 * calculation only while none are set.
 */
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace SpectanoAnalyzerSuite.TestCells.Others.Cells
{
    public class Other : TestCellBase<OtherTestCellSettings>
    {
        public override Guid Id => Others.PluginId;
        public override string Name => ResourceLibrary.ControlLabels.TestCellTypeOther;
        /// <summary>
        /// Getter-only with no initializer, so this and IsCoated stay false and ImageInverted stays
        /// null.
        /// </summary>
        public override bool HasGuardRing { get; }
        public override bool IsCoated { get; }
        public override string Description => string.Empty;
        public override DrawingImage ImageInverted { get; }
        public override double? Area => null;

        public static readonly string ImageKey = "TestCell." + nameof(Other);

        /// <summary>
        /// Looked up once per instance; the null-conditional chain yields null when no app or main
        /// window exists, but a resource of another type makes the cast throw.
        /// </summary>
        public override DrawingImage Image { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ImageKey);

        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>();

        public override Uri ConnectionDiagram { get; } = new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_Others.png", UriKind.RelativeOrAbsolute);

        public Other()
        {
        }

        public Other(Guid testCellGroup, OtherTestCellSettings settings)
        {
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        public override double? CalculateVacuumCapacity(double? sampleThickness) => null;
        public override bool InitializeFile(IFileContainer file)
        {
            Settings = file.GetOrCreateFile<OtherTestCellSettings>();
            UpdateSettings();
            return true;
        }

        protected override OtherTestCellSettings CalculateSettings() => Settings == null ? base.CalculateSettings() : Settings;
    }
}
