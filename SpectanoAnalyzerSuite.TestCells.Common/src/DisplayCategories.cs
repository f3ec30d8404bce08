namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public enum DisplayCategories
    {
        /// <summary>
        /// None is the default category for parameters not placed in a section.
        /// </summary>
        VacuumCapacitance, Images, Formulas, TestCellSettings, SampleThickness, BottomInfo, None,

        /// <summary>
        /// Sections the test cells' own settings put their rows in.
        /// </summary>
        Measurement, Meta, CylindricalElectrode, Electrodes, Inputs
    }
}
