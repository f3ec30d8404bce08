using System;
using System.Linq;
using System.Reflection;
using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
using SpectanoAnalyzerSuite.CylindricalElectrodes.Cells;
using SpectanoAnalyzerSuite.Dsh100Electrodes.Cells;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells;
using SpectanoAnalyzerSuiteTest.Gui;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.TestCells
{
    /// <summary>
    /// The geometry entered for a test cell: its settings' validation and the vacuum capacitance C0 each cell computes
    /// from it (expected values worked out by hand with eps0 = 8.854e-12 As/Vm, compared in pF).
    /// The cells derive from TestCellBase, whose Image members are PresentationCore's DrawingImage, so Mono can't load
    /// them: the C0 facts run only where WPF is (WpfFact); the settings run everywhere.
    /// </summary>
    public class TestCellGeometryTest
    {
        [Fact]
        public void CylindricalGeometryWhoseInnerDiameterIsNotBelowTheOuterIsInvalid()
        {
            var withGuard = new CylindricalWithGuardSettings { ElectrodeMaterial = "Steel", ElectrodeLength = 0.1, GuardGap = 0.002, InnerSampleDiameter = 0.02, OuterSampleDiameter = 0.01 };
            var withoutGuard = new CylindricalWithoutGuardSettings { ElectrodeMaterial = "Steel", ElectrodeLength = 0.1, InnerSampleDiameter = 0.02, OuterSampleDiameter = 0.02 };

            Assert.False(withGuard.IsValidForExecution);
            Assert.Contains(ErrorMessages.CylindricalTestCellMissmatch, withGuard.GetErrors(null).Cast<object>().Select(e => e.ToString()));
            Assert.False(withoutGuard.IsValidForExecution);

            withGuard.OuterSampleDiameter = 0.03;
            withoutGuard.InnerSampleDiameter = 0.01;
            Assert.True(withGuard.IsValidForExecution);
            Assert.True(withoutGuard.IsValidForExecution);
        }

        [Fact]
        public void GeometryWithoutAMandatoryValueIsInvalid()
        {
            var disk = new DiskWithGuardSettings { ElectrodeCoatingDiameter = 0.05 };
            var dsh100 = new Dsh100Settings();

            Assert.False(disk.IsValidForExecution);
            Assert.Equal(ErrorMessages.FieldIsMandatory, disk.GetErrors(nameof(DiskWithGuardSettings.GuardGap)).Cast<object>().Single().ToString());
            // The DSH100 cell has fixed electrodes: its settings start with d = 0.049 m and g = 0.001 m.
            Assert.True(dsh100.IsValidForExecution);
            dsh100.GuardGap = null;
            Assert.False(dsh100.IsValidForExecution);
        }

        [Fact]
        public void EveryMandatoryGeometryValueAndTheGivenC0GetALabelledRowOnTheirScreens()
        {
            // The test-cell screen builds a row for each property whose parameter attribute is in one of these sections
            // (testcellsettings.xaml.cs); an unknown label key leaves the attribute named "Error".
            var shownSections = new[] { DisplayCategories.None, DisplayCategories.Measurement, DisplayCategories.Meta, DisplayCategories.CylindricalElectrode, DisplayCategories.Electrodes, DisplayCategories.Inputs };
            var settingsTypes = new[] { typeof(DiskSettings), typeof(DiskWithGuardSettings), typeof(DiskWithGuardAndCoatingSettings), typeof(Dsh100Settings), typeof(CylindricalWithGuardSettings), typeof(CylindricalWithoutGuardSettings) };
            foreach (var property in settingsTypes.SelectMany(t => t.GetProperties()).Where(p => p.GetCustomAttributes(true).Any(a => a.GetType().Name == "RequiredAttribute")))
            {
                var parameter = Assert.IsType<TestCellSettingNumericalParameterAttribute>(property.GetCustomAttribute<TestCellSettingParameterBaseAttribute>(true));
                Assert.Contains(parameter.DisplayCategory, shownSections);
                Assert.NotEqual("Error", parameter.Name);
            }

            // The C0 of the other cell is entered on the vacuum capacitance view.
            var c0 = new OtherVacuumCapacitance().VacuumCapacitanceParameters.Single();
            Assert.Equal(nameof(OtherVacuumCapacitance.VacuumCapacity), c0.Item1.Name);
            Assert.Equal(DisplayCategories.VacuumCapacitance, c0.Item2.DisplayCategory);
            Assert.False(c0.Item2.IsReadOnly);
            Assert.Equal(ControlLabels.VacuumCapacitance, c0.Item2.Name);
        }

        [WpfFact]
        public void DiskCellsComputeC0FromDiameterGuardGapAndThickness()
        {
            // A = pi/4 * 0.05^2 = 1.9635e-3 m^2; C0 = 8.854e-12 * A / 0.001 = 17.385 pF
            Assert.Equal(17.385, 1e12 * new Disk(Guid.Empty, new DiskSettings { ElectrodeCoatingDiameter = 0.05 }).CalculateVacuumCapacity(0.001).Value, 3);
            // the guard gap widens the effective diameter: A = pi/4 * 0.051^2 = 2.0428e-3 m^2; C0 = 8.854e-12 * A / 0.002 = 9.0436 pF
            Assert.Equal(9.0436, 1e12 * new DiskWithGuard(Guid.Empty, new DiskWithGuardSettings { ElectrodeCoatingDiameter = 0.05, GuardGap = 0.001 }).CalculateVacuumCapacity(0.002).Value, 4);
            // coated, diameter of the coating: A = pi/4 * 0.04^2 = 1.2566e-3 m^2; C0 = 11.126 pF
            Assert.Equal(11.126, 1e12 * new DiskWithCoating(Guid.Empty, new DiskWithCoatingSettings { ElectrodeCoatingDiameter = 0.04 }).CalculateVacuumCapacity(0.001).Value, 3);
            // coated with guard ring: twice the guarded value above at half the thickness, 18.087 pF
            Assert.Equal(18.087, 1e12 * new DiskWithGuardAndCoating(Guid.Empty, new DiskWithGuardAndCoatingSettings { ElectrodeCoatingDiameter = 0.05, GuardGap = 0.001 }).CalculateVacuumCapacity(0.001).Value, 3);
            // no C0 without a thickness or without the guard gap the area needs
            Assert.Null(new Disk(Guid.Empty, new DiskSettings { ElectrodeCoatingDiameter = 0.05 }).CalculateVacuumCapacity(null));
            Assert.Null(new DiskWithGuard(Guid.Empty, new DiskWithGuardSettings { ElectrodeCoatingDiameter = 0.05 }).CalculateVacuumCapacity(0.001));
        }

        [WpfFact]
        public void CylindricalCellsComputeC0FromLengthAndDiameters()
        {
            // C0 = 8.854e-12 * 2 pi * 0.1 / ln(0.02 / 0.01) = 8.854e-12 * 0.62832 / 0.69315 = 8.0259 pF
            var withoutGuard = new CylindricalWithoutGuard(Guid.Empty, new CylindricalWithoutGuardSettings { ElectrodeLength = 0.1, InnerSampleDiameter = 0.01, OuterSampleDiameter = 0.02 });
            Assert.Equal(8.0259, 1e12 * withoutGuard.CalculateVacuumCapacity(null).Value, 4);
            // the guard gap adds to the length: 2 pi * (0.1 + 0.002) gives 8.0259 pF * 1.02 = 8.1864 pF
            var withGuard = new CylindricalWithGuard(Guid.Empty, new CylindricalWithGuardSettings { ElectrodeLength = 0.1, GuardGap = 0.002, InnerSampleDiameter = 0.01, OuterSampleDiameter = 0.02 });
            Assert.Equal(8.1864, 1e12 * withGuard.CalculateVacuumCapacity(null).Value, 4);
            Assert.Null(new CylindricalWithGuard(Guid.Empty, new CylindricalWithGuardSettings { ElectrodeLength = 0.1, InnerSampleDiameter = 0.01, OuterSampleDiameter = 0.02 }).CalculateVacuumCapacity(null));
        }

        [WpfFact]
        public void Dsh100CellsComputeC0FromTheirFixedElectrodesAndThickness()
        {
            // d + g = 0.049 + 0.001 m: A = pi/4 * 0.05^2 = 1.9635e-3 m^2; C0 = 8.854e-12 * A / 0.002 = 8.6924 pF
            Assert.Equal(8.6924, 1e12 * new Dsh100(Guid.Empty, new Dsh100Settings()).CalculateVacuumCapacity(0.002).Value, 4);
            Assert.Equal(17.385, 1e12 * new Dsh100WithCoating(Guid.Empty, new Dsh100WithCoatingSettings()).CalculateVacuumCapacity(0.001).Value, 3);
        }
    }
}
