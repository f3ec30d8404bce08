/*
 * Concrete variant of the guarded coated-disk settings. The version-2 TestCellSettings conversion
 * matches its file name and Id when it maps old selections to new settings.
 */
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskCoatedWithGuardSettingsTypeOne : DiskCoatedWithGuardSettingsBase
    {
        public static string FileName { get; } = "DiskCoatedWithGuardSettingsTypeOne.xml";

        public override string Name => FileName;

        public override Guid Id { get; } = new Guid("9BACA928-989E-474B-A7F1-3730A8D43594");
    }
}
