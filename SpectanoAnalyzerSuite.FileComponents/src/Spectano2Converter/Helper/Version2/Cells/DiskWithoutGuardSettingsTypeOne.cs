/*
 * Guard-less disk settings variant that differs from its siblings only in the fixed file name that
 * Name returns and in its own Id.
 */
using System;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskWithoutGuardSettingsTypeOne : DiskWithoutGuardSettingsBase
    {
        #region Propertie(s)
        public static string FileName { get; } = "DiskWithoutGuardSettingsTypeOne.xml";

        public override Guid Id
        {
            get;
        } = new Guid("8ACD26DB-A2C3-4A86-9D4A-24F668531585");

        public override string Name { get { return FileName; } }
        #endregion
    }
}
