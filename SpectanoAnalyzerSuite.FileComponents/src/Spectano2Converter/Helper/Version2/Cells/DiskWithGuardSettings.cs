/*
 * Version-2 settings for a guard-ring disk cell, stored under a fixed file name. Convert works
 * inside the container returned by OpenContainer, removes the old entry, and fills the current
 * DiskWithGuardSettings type of the DiskElectrodes test cell.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.Common.Enumerations;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskWithGuardSettings : DiskSettingsBase
    {
        #region Propertie(s)

        public static string FileName { get; } = "DiskElectrodesWithGuardRingSettings.xml";

        public override Guid Id { get; } = new Guid("B20A9631-0BDC-48B8-840D-3354417C66DC");

        public override string Name { get { return FileName; } }

        [TestCellSettingTextualParameter(nameof(ElectrodeMaterial), "ElectrodeMaterialShort", 100, false, DisplayCategories.Electrodes)]
        public string ElectrodeMaterial { get; set; }

        /// <summary>
        /// Required on both ElectrodeDiameter and GuardGap; the cell's Area and vacuum capacitance
        /// stay null while either is missing.
        /// </summary>
        [Required(
            ErrorMessageResourceType = typeof (ErrorMessages),
            ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? ElectrodeDiameter { get; set; }

        [Required(
            ErrorMessageResourceType = typeof (ErrorMessages),
            ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? GuardGap { get; set; }

        public override bool HasGuardRing { get; set; } = true;

        public override bool IsCoated { get; set; }
        
        #endregion

        #region Method(s)

        public override IFileContent Convert(IFileContainer file, object parameter = null)
        {
            var fileContainer = OpenContainer(file);

            var oldCellSettings = parameter == null ? Name : (string)parameter;
            // The old entry is named by this object's Name unless a name string is passed as
            // parameter.
            fileContainer.Remove(oldCellSettings);

            var cellSettings = fileContainer.GetOrCreateFile<TestCells.DiskElectrodes.Cells.DiskWithGuardSettings>();
            cellSettings.ElectrodeMaterial = ElectrodeMaterial;
            // The version-2 electrode diameter is stored as ElectrodeCoatingDiameter in the new
            // type; HasGuardRing and IsCoated are not copied.
            cellSettings.ElectrodeCoatingDiameter = ElectrodeDiameter;
            cellSettings.GuardGap = GuardGap;

            // Returns the new settings object, not this one.
            return cellSettings;
        }

        #endregion
    }
}
