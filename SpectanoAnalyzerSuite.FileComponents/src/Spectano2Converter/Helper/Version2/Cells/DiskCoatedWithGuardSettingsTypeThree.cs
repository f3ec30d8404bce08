/*
 * Third variant of the guarded coated-disk settings. Like its siblings it fixes a file name and an
 * Id, and it also repeats the mandatory-field rule on its own GuardGap override.
 */
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.ComponentModel.DataAnnotations;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskCoatedWithGuardSettingsTypeThree : DiskCoatedWithGuardSettingsBase
    {
        public static string FileName { get; } = "DiskCoatedWithGuardSettingsTypeThree.xml";

        public override string Name => FileName;

        /// <summary>
        /// GuardGap is overridden only to carry the Required attribute on this property directly.
        /// The override is a plain auto-property, so values are handled as in the base.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public override double? GuardGap { get; set; }

        public override Guid Id { get; } = new Guid("66990EE4-82C2-47BE-82D8-23C8B0D963C8");
    }
}
