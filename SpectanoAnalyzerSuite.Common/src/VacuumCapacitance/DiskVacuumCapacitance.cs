/*
 * Holds the vacuum capacitance for disk-shaped samples as a nullable value, identical in behaviour
 * to the cylindrical variant.
 */
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Common.VacuumCapacitance {

  public class DiskVacuumCapacitance : VacuumCapacitanceBase {
    private double? vacuumCapacity;

    [TestCellSettingNumericalParameter("VacuumCapacitance", "VacuumCapacitanceShort", 0, 1, 1, true, "F", DisplayCategories.VacuumCapacitance, "F2")]
    public override double? VacuumCapacity {
      get => this.vacuumCapacity;
      set {
        // Returning early prevents a redundant PropertyChanged, which would otherwise trigger
        // ValidateCustomAttributes and AdaptCustomAttributes again.
        if (Equals(this.vacuumCapacity, value))
          return;

        this.vacuumCapacity = value;

        this.OnPropertyChanged("VacuumCapacity");
      }
    }

    public override VacuumCapacitanceBase Clone() {
      var result = new DiskVacuumCapacitance() {
        VacuumCapacity = VacuumCapacity,
        RelatedTestCellSettingsId = RelatedTestCellSettingsId
      };

      // The test cell lookup happens here rather than in the initializer, because the new object
      // has no TestCellsManager until this call.
      result.Initialize(this.TestCellsManager);

      return result;
    }

    public override void Validate(string propertyName) {
    }
  }
}
