/*
 * Second variant of the guarded coated-disk settings. Only its file name and Id tell it apart, and
 * the version-2 conversion matches on that Id.
 */
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskCoatedWithGuardSettingsTypeTwo : DiskCoatedWithGuardSettingsBase
    {
        public static string FileName { get; } = "DiskCoatedWithGuardSettingsTypeTwo.xml";

        public override string Name => FileName;

        public override Guid Id { get; } = new Guid("31C6C9A7-FB6B-4F30-81D3-533D9A8DF421");
    }
}
