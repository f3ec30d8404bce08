/*
 * Holds the vacuum capacitance for samples of other shapes, where the capacity is mandatory only
 * when the linked test cell settings supply no area. Any property change on this object or on the
 * linked settings runs ValidateCustomAttributes, which calls the static validator to add or remove
 * the mandatory-field error. It also runs AdaptCustomAttributes, which makes the capacity
 * parameter read-only while an area is present.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Common.VacuumCapacitance {

  public class OtherVacuumCapacitance : VacuumCapacitanceBase {
    private double? vacuumCapacity;

    /// <summary>
    /// Always returns Success; the result is reported instead through AddError and RemoveError on
    /// the instance. The check reads the instance's current VacuumCapacity, not newValue.
    /// </summary>
    public static ValidationResult ValidateVacuumCapacitance(double? newValue, ValidationContext context) {

      // Objects of other types, and instances not yet linked to a test cell, pass without any
      // error being recorded.
      if (!(context.ObjectInstance is OtherVacuumCapacitance otherVacuumCapacitance))
        return ValidationResult.Success;

      if(otherVacuumCapacitance.TestCell == null) 
        return ValidationResult.Success;

      var testCellSettings = otherVacuumCapacitance.TestCell.Settings as ITestCellSettingsWithArea;
      // Example: settings without an area and a null capacity record FieldIsMandatory; once either
      // the area or the capacity has a value, the error is removed.
      if ((testCellSettings == null || !testCellSettings.Area.HasValue) && !otherVacuumCapacitance.VacuumCapacity.HasValue)
      {
        otherVacuumCapacitance.AddError(nameof(otherVacuumCapacitance.VacuumCapacity), ErrorMessages.FieldIsMandatory);
      }
      else {
        otherVacuumCapacitance.RemoveError(nameof(otherVacuumCapacitance.VacuumCapacity));
      }

      return ValidationResult.Success;
    }

    [TestCellSettingNumericalParameter("VacuumCapacitance", "VacuumCapacitanceShort", 0, 1, 1, false, "F", DisplayCategories.VacuumCapacitance)]
    [CustomValidation(typeof(OtherVacuumCapacitance), nameof(ValidateVacuumCapacitance))]
    [Required(ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory),ErrorMessageResourceType = typeof(ErrorMessages))]
    public override double? VacuumCapacity {
      get => this.vacuumCapacity;
      set {
        if (Equals(this.vacuumCapacity, value))
          return;

        this.vacuumCapacity = value;

        this.OnPropertyChanged(nameof(VacuumCapacity));
      }
    }

    public override VacuumCapacitanceBase Clone() {
      var result = new OtherVacuumCapacitance() {
        VacuumCapacity = this.VacuumCapacity,
        RelatedTestCellSettingsId = this.RelatedTestCellSettingsId
      };

      result.Initialize(this.TestCellsManager);

      return result;
    }

    public override void ValidateCustomAttributes() {

      // Validation is skipped until the global data manager exists and reports its suites as
      // initialized, so no errors are recorded during startup.
      if (SpectanoApp.Current.GlobalDataManager == null || !SpectanoApp.Current.GlobalDataManager.IsSuitesInitialized)
        return;

      OtherVacuumCapacitance.ValidateVacuumCapacitance(this.VacuumCapacity, new ValidationContext(this));
    }

    public override void AdaptCustomAttributes() {

      if (!this.HasTestCell)
        return;

      // Picks the first numerical parameter attribute among the reflected properties; here that is
      // the one on VacuumCapacity.
      var e = this.VacuumCapacitanceParameters?.Select(p => p.Item2).OfType<TestCellSettingNumericalParameterAttribute>().FirstOrDefault();
      if (e == null)
        return;

      var testCellSettings = (this.TestCell.Settings as ITestCellSettingsWithArea);

      bool tmp = e.IsReadOnly;
      // While the settings carry an area, the capacity is read-only; AttributeChanged is raised
      // only when this flag actually flips.
      e.IsReadOnly = testCellSettings?.Area != null;

      if (tmp != e.IsReadOnly)
        this.OnAttributeChanged(e);
    }
  }
}
