/*
 * Holds the guarded counterpart of the coated disk test cell model, together with the family of
 * coated settings without a guard ring. DiskCoatedWithGuard mirrors DiskCoatedWithoutGuard, but it
 * widens the effective diameter by the guard gap and needs that gap before it yields any area or
 * capacitance. DiskCoatedWithoutGuardSettingsBase converts its three file variants into
 * DiskWithCoatingSettings. Each variant only fixes the file name and Id that the TestCellSettings
 * mapping matches on.
 */
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells;
using System;
using System.Collections.Generic;
using System.Windows.Media;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskCoatedWithGuard<T> : TestCellBase<T>
    where T : DiskCoatedWithGuardSettingsBase, new()
    {
        public static string ImageKey { get; } = $"TestCell.{typeof(T).Name}";

        public static string InvertedImageKey { get; } = $"TestCell.{typeof(T).Name}.Inverted";

        public static string FormulaKey { get; } = $"TestCell.{typeof(T).Name}.Formula";

        /// <summary>
        /// One plugin Id is shared by every closed DiskCoatedWithGuard&lt;T&gt;, and it differs
        /// from the Id of the model without a guard ring.
        /// </summary>
        private readonly Guid testCellPluginId = new Guid("D71993E3-05CC-4D80-BC15-A90EDF981F03");

        public override bool HasGuardRing { get; } = true;

        public override bool IsCoated { get; } = true;

        public override Guid Id => this.testCellPluginId;

        public override string Name => ResourceHelper.GetResourceLookup(typeof(ControlLabels), typeof(T).Name);

        public override string Description => string.Empty;

        public override DrawingImage Image { get; } =
 (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ImageKey);

        public override DrawingImage ImageInverted { get; } =
 (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(InvertedImageKey);

        public override double? Area
        {
            get
            {
                if (!(this.Settings.CoatingDiameter.HasValue && this.Settings.GuardGap.HasValue))
                {
                    return null;
                }

                // Returns the area of a disk whose diameter is the coating diameter plus the guard
                // gap: π/4·(d+g)². With d = 0.05 and g = 0.002 that is 0.7854 × 0.002704 ≈
                // 0.0021237.
                const double pi4 = Math.PI / 4;
                var electrodeCoatingRadius = this.Settings.CoatingDiameter.Value;
                var guardGap = this.Settings.GuardGap.Value;
                return pi4 * Math.Pow((electrodeCoatingRadius + guardGap), 2);
            }
        }

        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>();

        public override Uri ConnectionDiagram { get; } =
new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DiskElectrodes_with_GuardRing.png", UriKind.RelativeOrAbsolute);

        public DiskCoatedWithGuard()
        {
        }

        public DiskCoatedWithGuard(Guid testCellGroup, T settings)
        {
            this.TestCellGroup = testCellGroup;
            this.Settings = settings;
            this.UpdateSettings();
        }

        /// <summary>
        /// Checks all three inputs itself, so Area is never null past this check. The result is
        /// ε0·Area/t; for example, 0.0021237 × 8.854e-12 / 0.001 ≈ 1.88e-11 F.
        /// </summary>
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            if (!(this.Settings.CoatingDiameter.HasValue && this.Settings.GuardGap.HasValue && sampleThickness.HasValue))
            {
                return null;
            }

            const double vacuumPermittivity = 8.854e-12;
            var area = this.Area * vacuumPermittivity;
            var sampleLayerThickness = sampleThickness.Value;
            return area / sampleLayerThickness;
        }

        /// <summary>
        /// Replaces any settings given to the constructor with the container's T, loading or
        /// creating that file, and always reports success.
        /// </summary>
        public override bool InitializeFile(IFileContainer file)
        {
            this.Settings = file.GetOrCreateFile<T>();
            this.UpdateSettings();
            return true;
        }

        /// <summary>
        /// Returns the current settings when assigned and uses the base calculation only when none
        /// are set.
        /// </summary>
        protected override T CalculateSettings()
        {
            return this.Settings ?? base.CalculateSettings();
        }
    }

    /// <summary>
    /// Base for coated disk settings without a guard ring. HasGuardRing is overridden as a settable
    /// property that starts false.
    /// </summary>
    public abstract class DiskCoatedWithoutGuardSettingsBase : DiskCoatedSettingsBase
    {
        public override bool HasGuardRing { get; set; }

        [TestCellSettingTextualParameter(@"ElectrodeMaterial", @"ElectrodeMaterialShort", 100, false, DisplayCategories.Inputs)]
        public string ElectrodeMaterial { get; set; }

        /// <summary>
        /// Follows the same steps as the guarded conversion. It deletes the old file named by
        /// parameter or this.Name, then gets or creates DiskWithCoatingSettings and copies the
        /// electrode material, coating material and coating diameter. There is no guard gap to
        /// carry over.
        /// </summary>
        public override IFileContent Convert(IFileContainer file, object parameter = null)
        {
            var f = TestCellSettingsBase.OpenContainer(file);
            var fileName = parameter == null ? this.Name : (string)parameter;
            f.Remove(fileName);
            var converted = f.GetOrCreateFile<DiskWithCoatingSettings>();
            converted.ElectrodeMaterial = this.ElectrodeMaterial;
            converted.CoatingMaterial = this.CoatingMaterial;
            converted.ElectrodeCoatingDiameter = this.CoatingDiameter;
            return converted;
        }
    }

    /// <summary>
    /// The concrete variants differ only in file name and Id. Name returns the file name, so each
    /// file is stored and removed under that name.
    /// </summary>
    public class DiskCoatedWithoutGuardSettingsTypeOne : DiskCoatedWithoutGuardSettingsBase
    {
        public static string FileName { get; } = "DiskCoatedWithoutGuardSettingsTypeOne.xml";

        public override string Name => FileName;

        public override Guid Id { get; } = new Guid("2E93B296-92E1-4593-9E88-6ED566D65906");
    }

    public class DiskCoatedWithoutGuardSettingsTypeThree : DiskCoatedWithoutGuardSettingsBase
    {
        public static string FileName { get; } = "DiskCoatedWithoutGuardSettingsTypeThree.xml";

        public override string Name => FileName;

        public override Guid Id { get; } = new Guid("F37790AF-9712-40E9-ABE7-4FFD90A33EFA");
    }

    public class DiskCoatedWithoutGuardSettingsTypeTwo : DiskCoatedWithoutGuardSettingsBase
    {
        public static string FileName { get; } = "DiskCoatedWithoutGuardSettingsTypeTwo.xml";

        public override string Name => FileName;

        public override Guid Id { get; } = new Guid("C928EB77-2D00-4981-87B1-5C1A6A568DB8");
    }
}
