namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public enum DisplayCategories
    {
        /// <summary>
        /// None is the default category for parameters not placed in a section.
        /// </summary>
        VacuumCapacitance, Images, Formulas, TestCellSettings, SampleThickness, BottomInfo, None
    }
}
