/*
 * Holds the vacuum capacitance for cylindrical samples as a plain nullable value entered by the
 * user, with no custom validation.
 */
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Common.VacuumCapacitance {

  public class CylindricalVacuumCapacitance : VacuumCapacitanceBase {
    private double? vacuumCapacity;

    [TestCellSettingNumericalParameter("VacuumCapacitance", "VacuumCapacitanceShort", 0, 1, 1, true, "F", DisplayCategories.VacuumCapacitance, "F2")]
    public override double? VacuumCapacity {
      get => this.vacuumCapacity;
      set {
        // Skips unchanged values, because every PropertyChanged from this object runs validation
        // and attribute adaptation in the base class.
        if (Equals(this.vacuumCapacity, value))
          return;

        this.vacuumCapacity = value;

        this.OnPropertyChanged("VacuumCapacity");
      }
    }

    public override VacuumCapacitanceBase Clone() {
      var result = new CylindricalVacuumCapacitance() {
        VacuumCapacity = this.VacuumCapacity,
        RelatedTestCellSettingsId = this.RelatedTestCellSettingsId
      };

      // The initializer sets the settings id while the copy has no manager, so no test cell is
      // resolved at that point; Initialize with this object's manager performs the lookup and
      // hooks the cell's settings.
      result.Initialize(this.TestCellsManager);

      return result;
    }

    public override void Validate(string propertyName) {
    }
  }
}
