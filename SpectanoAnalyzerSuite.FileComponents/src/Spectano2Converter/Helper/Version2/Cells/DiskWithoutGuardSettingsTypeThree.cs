/*
 * Guard-less disk settings variant, distinguished only by the fixed file name returned as Name and
 * by its own Id value.
 */
using System;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskWithoutGuardSettingsTypeThree : DiskWithoutGuardSettingsBase
    {
        #region Propertie(s)
        public static string FileName { get; } = "DiskWithoutGuardSettingsTypeThree.xml";

        public override Guid Id
        {
            get;
        } = new Guid("9B3B3EA6-7AB9-4BBD-B5F2-B0484B3697DE");

        public override string Name { get { return FileName; } }

        #endregion
    }
}
