/*
 * Describes the version-2 disk electrode test cell with a guard ring and computes its electrode
 * area and vacuum capacitance from a DiskWithGuardSettings object. Settings come either from the
 * constructor or from InitializeFile, which loads or creates the settings file in a container;
 * both then call UpdateSettings. Area and CalculateVacuumCapacity return null until both
 * ElectrodeDiameter and GuardGap are set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskWithGuard : TestCellBase<DiskWithGuardSettings>
    {
        #region Field(s)
        /// <summary>
        /// Static, so PluginId and Id return the same identifier for every instance.
        /// </summary>
        private static readonly Guid TestCellPluginId = new Guid("EE91A37C-C044-4A9D-ACEE-89E4F70B9FDA");
        #endregion
        #region Propertie(s)
        public static Guid PluginId
        {
            get
            {
                return TestCellPluginId;
            }
        }

        public override Guid Id
        {
            get
            {
                return TestCellPluginId;
            }
        }

        public override string Name
        {
            get
            {
                return ResourceLibrary.ControlLabels.TestCellTypeDiskElectrodeWithGuardRing;
            }
        }

        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        public override bool HasGuardRing { get; } = true;

        /// <summary>
        /// The null-conditional chain makes the image null when there is no application, window
        /// manager or main window. Casting that null to DrawingImage is allowed.
        /// </summary>
        public override DrawingImage Image { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource("TestCell.DiskWithGuardRing");

        public override DrawingImage ImageInverted { get; } = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?.TryFindResource("TestCell.DiskWithGuardRing.Inverted");

        public override double? Area
        {
            get
            {
                // The guard gap is added to the electrode diameter before squaring. Example:
                // diameter 0.05 and gap 0.002 give 0.052² · π/4 ≈ 0.0021237.
                if (!Settings.ElectrodeDiameter.HasValue || !Settings.GuardGap.HasValue) return null;
                const double factor = 0.5 * 0.5 * Math.PI;

                return factor * Math.Pow(Settings.ElectrodeDiameter.Value + Settings.GuardGap.Value, 2);
            }
        }

        public override bool IsCoated
        {
            get
            {
                return false;
            }
        }

        public override List<string> FormulaForCalculatingVacuumCapacitance { get; } = new List<string>();

        public override Uri ConnectionDiagram { get; } = new Uri("/SpectanoAnalyzerSuite.GuiComponents;component/Resources/ConnectionDiagram_DiskElectrodes_with_GuardRing.png", UriKind.RelativeOrAbsolute);

        #endregion
        #region Constructor(s)
        public DiskWithGuard()
        {
        }

        public DiskWithGuard(Guid testCellGroup, DiskWithGuardSettings settings)
        {
            TestCellGroup = testCellGroup;
            Settings = settings;
            UpdateSettings();
        }

        #endregion
        #region Method(s)
        public override double? CalculateVacuumCapacity(double? sampleThickness)
        {
            if (!Settings.ElectrodeDiameter.HasValue || !Settings.GuardGap.HasValue || !sampleThickness.HasValue) return null;
            const double epsilon0 = 8.854e-12;
            // Diameter and gap were checked above, so Area is not null here. Example: area
            // 0.0021237 and thickness 0.001 give 8.854e-12 · 0.0021237 / 0.001 ≈ 1.88e-11; a
            // thickness of 0 gives infinity under double division.
            var a = epsilon0*Area;
            var d = sampleThickness.Value;
            return a/d;
        }

        public override bool InitializeFile(IFileContainer file)
        {
            Settings = file.GetOrCreateFile<DiskWithGuardSettings>();
            UpdateSettings();

            return true;
        }

        protected override DiskWithGuardSettings CalculateSettings()
        {
            // Returns the current Settings when present and falls back to the base result
            // otherwise.
            return Settings ?? base.CalculateSettings();
        }
        #endregion
    }
}
