/*
 * Describes a disk electrode test cell without guard ring, generic over its settings type so one
 * class serves several settings variants. Resource keys and the display name are built from the
 * settings type's name, so each variant finds its own images and label. Area and vacuum
 * capacitance use only ElectrodeDiameter and return null until it is set. Settings arrive through
 * the constructor or InitializeFile, and each path then calls UpdateSettings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    /// <summary>
    /// T must derive from DiskWithoutGuardSettingsBase and have a public parameterless constructor.
    /// </summary>
    public class DiskWithoutGuard<T> : TestCellBase<T> where T : DiskWithoutGuardSettingsBase, new()
    {
        #region Field(s)
        /// <summary>
        /// An instance field, yet every closed type returns this same identifier.
        /// </summary>
        private readonly Guid testCellPluginId = new Guid("9242EB38-3D61-45D6-80A6-A677D316EE1F");
        #endregion
        #region Propertie(s)
        /// <summary>
        /// Static members exist once per closed generic type. Example: for
        /// DiskWithoutGuardSettingsTypeOne this key is TestCell.DiskWithoutGuardSettingsTypeOne.
        /// </summary>
        public static string ImageKey { get; } = $"TestCell.{typeof(T).Name}";

        public static string InvertedImageKey { get; } = $"TestCell.{typeof(T).Name}.Inverted";

        public static string FormulaKey { get; } = $"TestCell.{typeof(T).Name}.Formula";

        /// <summary>
        /// Get-only with no initializer, so both flags stay false.
        /// </summary>
        public override bool HasGuardRing { get; }

        public override bool IsCoated { get; }

        public override Guid Id
        {
            get
            {
                return testCellPluginId;
            }
        }

        public override string Name
        {
            get
            {
                return ResourceHelper.GetResourceLookup(typeof(ResourceLibrary.ControlLabels), typeof(T).Name);
            }
        }

        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        public override DrawingImage Image { get; } =
            (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(ImageKey);

        public override DrawingImage ImageInverted { get; } =
            (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource(InvertedImageKey);

        public override double? Area
        {
            get {
                if (!Settings.ElectrodeDiameter.HasValue) return null;
                const double factor = 0.5 * 0.5 * Math.PI;

                // Example: diameter 0.04 gives 0.0016 · π/4 ≈ 0.0012566.
                return factor * Math.Pow(Settings.ElectrodeDiameter.Value, 2);
            }
        }

        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>();

        public override Uri ConnectionDiagram { get; } = new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DiskElectrodes_without_GuardRing.png", UriKind.RelativeOrAbsolute);

        #endregion
        #region Constructor(s)
        public DiskWithoutGuard()
        {
        }

        public DiskWithoutGuard(Guid testCellGroup, T settings)
        {
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        #endregion
        #region Method(s)
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            if (!Settings.ElectrodeDiameter.HasValue || !sampleThickness.HasValue) return null;
            const double epsilon0 = 8.854e-12;
            // ElectrodeDiameter was checked above, so Area is not null here; a thickness of 0
            // yields infinity.
            var a = epsilon0 * Area;
            var d = sampleThickness.Value;
            return a / d;
        }

        public override bool InitializeFile(IFileContainer file)
        {
            Settings = file.GetOrCreateFile<T>();
            UpdateSettings();

            return true;
        }

        protected override T CalculateSettings()
        {
            // Returns the current Settings when present and falls back to the base result
            // otherwise.
            return Settings ?? base.CalculateSettings();
        }
        #endregion
    }
}
