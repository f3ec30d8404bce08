/*
 * Test cell model for a coated disk electrode without a guard ring, generic over one of the
 * version-2 without-guard settings types. Settings arrive either through the constructor or
 * through InitializeFile, which loads them from a file container; both paths then call
 * UpdateSettings. Area and CalculateVacuumCapacity derive the electrode area and the empty-cell
 * capacitance from the coating diameter. Both return null while a needed input is missing.
 */
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.Collections.Generic;
using System.Windows.Media;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskCoatedWithoutGuard<T> : TestCellBase<T>
    where T : DiskCoatedWithoutGuardSettingsBase, new()
    {
        /// <summary>
        /// These keys are static per closed generic type, so each settings type gets its own. For T
        /// = DiskCoatedWithoutGuardSettingsTypeOne the image key is
        /// TestCell.DiskCoatedWithoutGuardSettingsTypeOne.
        /// </summary>
        public static string ImageKey { get; } = $"TestCell.{typeof(T).Name}";

        public static string InvertedImageKey { get; } = $"TestCell.{typeof(T).Name}.Inverted";

        public static string FormulaKey { get; } = $"TestCell.{typeof(T).Name}.Formula";

        private readonly Guid testCellPluginId = new Guid("D02D1EF3-A991-4C43-8F68-5A0CB193F3F2");

        public override bool HasGuardRing { get; }

        public override bool IsCoated { get; } = true;

        public override Guid Id => this.testCellPluginId;

        public override string Name => ResourceHelper.GetResourceLookup(typeof(ControlLabels), typeof(T).Name);

        public override string Description => string.Empty;

        /// <summary>
        /// Resolved once, when the instance is created. The value is null if there is no running
        /// app, window manager or main window, or if the resource is not found.
        /// </summary>
        public override DrawingImage Image { get; } =
 (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ImageKey);

        public override DrawingImage ImageInverted { get; } =
 (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(InvertedImageKey);

        public override double? Area
        {
            get
            {
                if (!this.Settings.CoatingDiameter.HasValue)
                {
                    return null;
                }

                // Treats CoatingDiameter as a diameter d and returns the disk area π/4·d². For
                // example, d = 0.05 gives 0.7854 × 0.0025 ≈ 0.0019635.
                const double pi4 = Math.PI / 4;
                var electrodeCoatingRadius = this.Settings.CoatingDiameter.Value;
                return pi4 * Math.Pow(electrodeCoatingRadius, 2);
            }
        }

        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>();

        public override Uri ConnectionDiagram { get; } =
new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DiskElectrodes_without_GuardRing.png", UriKind.RelativeOrAbsolute);

        public DiskCoatedWithoutGuard()
        {
        }

        public DiskCoatedWithoutGuard(Guid testCellGroup, T settings)
        {
            this.TestCellGroup = testCellGroup;
            this.Settings = settings;
            this.UpdateSettings();
        }

        /// <summary>
        /// Uses the plate-capacitor formula C0 = ε0·A/t with Area and the given thickness. With A ≈
        /// 0.0019635 m² and t = 0.001 m the result is about 1.74e-11 F. Returns null when the
        /// diameter or the thickness is missing.
        /// </summary>
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            if (!(this.Settings.CoatingDiameter.HasValue && sampleThickness.HasValue))
            {
                return null;
            }

            const double vacuumPermittivity = 8.854e-12;
            var area = this.Area * vacuumPermittivity;
            var sampleLayerThickness = sampleThickness.Value;
            return area / sampleLayerThickness;
        }

        public override bool InitializeFile(IFileContainer file)
        {
            this.Settings = file.GetOrCreateFile<T>();
            this.UpdateSettings();
            return true;
        }

        /// <summary>
        /// Keeps settings that are already assigned and falls back to the base calculation only
        /// when none are set.
        /// </summary>
        protected override T CalculateSettings()
        {
            return this.Settings ?? base.CalculateSettings();
        }
    }
}
