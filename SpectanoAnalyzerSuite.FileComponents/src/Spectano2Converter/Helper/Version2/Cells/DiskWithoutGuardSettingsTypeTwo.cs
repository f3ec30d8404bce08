/*
 * Guard-less disk settings variant whose only own data are the fixed file name that Name returns
 * and its Id.
 */
using System;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public class DiskWithoutGuardSettingsTypeTwo : DiskWithoutGuardSettingsBase
    {
        #region Propertie(s)
        public static string FileName { get; } = "DiskWithoutGuardSettingsTypeTwo.xml";

        public override Guid Id
        {
            get;
        } = new Guid("7CDFAA4E-8FD9-4B01-B9A7-B4C2D1C9B12C");

        public override string Name { get { return FileName; } }

        #endregion
    }
}
