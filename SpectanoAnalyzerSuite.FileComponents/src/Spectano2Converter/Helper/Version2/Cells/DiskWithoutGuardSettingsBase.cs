/*
 * Shared version-2 settings for the guard-less disk variants; each variant supplies only its file
 * name and Id. Convert works inside the container from OpenContainer. It removes the old entry
 * named by Name or by the string parameter, then fills the current DiskSettings type, so all
 * variants convert into the same target type.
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
    public abstract class DiskWithoutGuardSettingsBase : DiskSettingsBase, IConvertFile
    {
        #region Propertie(s)
        [TestCellSettingTextualParameter(nameof(ElectrodeMaterial), "ElectrodeMaterialShort", 100, false, DisplayCategories.Electrodes)]
        public string ElectrodeMaterial { get; set; }

        [Required(
            ErrorMessageResourceType = typeof(ErrorMessages),
            ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? ElectrodeDiameter { get; set; }

        /// <summary>
        /// Both flags default to false and are not carried over by Convert.
        /// </summary>
        public override bool HasGuardRing { get; set; } = false;

        public override bool IsCoated { get; set; } = false;
        #endregion

        #region Method(s)

        public override IFileContent Convert(IFileContainer file, object parameter = null)
        {
            var fileContainer = OpenContainer(file);

            var oldCellSettings = parameter == null ? Name : (string)parameter;
            fileContainer.Remove(oldCellSettings);

            var cellSettings = fileContainer.GetOrCreateFile<TestCells.DiskElectrodes.Cells.DiskSettings>();
            // The version-2 diameter becomes ElectrodeCoatingDiameter in the new type.
            cellSettings.ElectrodeCoatingDiameter = ElectrodeDiameter;
            cellSettings.ElectrodeMaterial = ElectrodeMaterial;

            return cellSettings;
        }

        #endregion
    }
}
