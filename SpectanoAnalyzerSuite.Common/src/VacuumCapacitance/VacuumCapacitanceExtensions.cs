/*
 * Creates the vacuum capacitance variant matching a test cell's sample thickness type and links it
 * to that test cell through the given manager.
 */
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.VacuumCapacitance
{

    public static class VacuumCapacitanceExtensions {
    public static VacuumCapacitanceBase CreateVacuumCapacitance(this TestCellSettingsBase testCellSettings, TestCellsManager testCellsManager) {

      switch (testCellSettings.SampleThicknessType) {
        case SampleThicknessType.Cylindrical: {
            // At this point there is no manager, so the setter only stores the id; Initialize then
            // assigns the manager and resolves the test cell. The second assignment is a no-op,
            // because the id is unchanged.
            var result = new CylindricalVacuumCapacitance() { RelatedTestCellSettingsId = testCellSettings.Id };
            result.Initialize(testCellsManager);
            result.RelatedTestCellSettingsId = testCellSettings.Id;

            return result;
          }
        case SampleThicknessType.Disk: {
            var result = new DiskVacuumCapacitance() { RelatedTestCellSettingsId = testCellSettings.Id };
            result.Initialize(testCellsManager);
            result.RelatedTestCellSettingsId = testCellSettings.Id;

            return result;
          }
        case SampleThicknessType.Others: {
            var result = new OtherVacuumCapacitance() { RelatedTestCellSettingsId = testCellSettings.Id };
            result.Initialize(testCellsManager);
            result.RelatedTestCellSettingsId = testCellSettings.Id;

            return result;
          }
      }

      // Any thickness type other than the three handled ones yields null, so callers have to
      // handle a missing result.
      return null;
    }
  }
}
