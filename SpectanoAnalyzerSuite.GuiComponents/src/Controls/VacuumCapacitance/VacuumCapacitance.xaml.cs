/*
 * Shows the vacuum capacitance parameters in a grid and keeps the vacuum capacity value computed
 * by the test cell current. The value is recalculated from the sample thickness whenever the
 * thickness or the test cell settings raise PropertyChanged. It is also recalculated when the
 * vacuum capacitance object raises AttributeChanged, which first rebuilds the rows. Each row holds
 * a pair of controls for one parameter.
 */
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
using SpectanoAnalyzerSuite.GuiComponents.Helper;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.Linq;
using System.Windows.Controls;
using SpectanoAnalyzerSuite.TestCells.Others.Cells;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.VacuumCapacitance
{
    /// <summary>
    /// Interaction logic for VacuumCapacitance.xaml
    /// </summary>
    public partial class VacuumCapacitance
    {
        public VacuumCapacitanceBase VacuumCapacity { get; private set; }
        public SampleThicknessBase Thickness { get; private set; }
        public ITestCell<ITestCellSettings> TestCell { get; private set; }


        public VacuumCapacitance(VacuumCapacitanceBase vacuumCapacitance, SampleThicknessBase sampleThickness, ITestCell<ITestCellSettings> testCell)
        {
            Thickness = sampleThickness;
            // The thickness is optional; when it is null, only settings and attribute changes
            // trigger a recalculation.
            if (Thickness != null)
            {
                Thickness.PropertyChanged += (s, e) => CalculateVacuumCapacitance();
            }
            TestCell = testCell;
            // TestCell and its Settings are dereferenced here, so neither may be null.
            TestCell.Settings.PropertyChanged += (s, e) => CalculateVacuumCapacitance();
            VacuumCapacity = vacuumCapacitance;
            // The rows are rebuilt before recalculating, so the new value is written after the new
            // controls exist.
            VacuumCapacity.AttributeChanged += (sender, args) =>
            {
                InitializeVacuumCapacitance();
                CalculateVacuumCapacitance();
            };
            // The container must exist before InitializeVacuumCapacitance adds rows to it.
            InitializeComponent();
            InitializeVacuumCapacitance();
            CalculateVacuumCapacitance();
        }

        private void CalculateVacuumCapacitance()
        {
            // For an Other test cell no value is computed, so VacuumCapacity keeps whatever it
            // already held.
            if (TestCell is Other)
            {
                return;
            }
            // A null thickness object passes null to the test cell's calculation.
            VacuumCapacity.VacuumCapacity =
                TestCell.CalculateVacuumCapacity(Thickness?.SampleThickness);
        }

        private void InitializeVacuumCapacitance()
        {
            // No IsVisible filter is applied, so every parameter in the category gets a row.
            var parameters = VacuumCapacity.VacuumCapacitanceParameters.OrderBy(p => p.Item2.DisplayPosition).ToList();

            VacuumCapacitanceContainer.RemoveTaggedRows(VacuumCapacitanceContainer.Tag.ToString());

            parameters.Where(a => a.Item2.DisplayCategory.Equals(DisplayCategories.VacuumCapacitance)).ToList()
                .ForEach(p => BuildUpParameterRow(VacuumCapacitanceContainer, p));
        }

        private void BuildUpParameterRow(Grid container, Tuple<System.Reflection.PropertyInfo, TestCellSettingParameterBaseAttribute> parameter)
        {
            var prop = parameter.Item1;
            var attribute = parameter.Item2;
            var row = container.RowDefinitions.Count;
            const int column = 0;
            // This grid uses only two columns: the label in column 0 and the value control in
            // column 1.
            const int column2 = 1;

            var rowDef = new RowDefinition { Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto) };
            container.RowDefinitions.Add(rowDef);
            rowDef.Tag = container.Tag;

            var controls = attribute.BuildUpControls(prop.Name, VacuumCapacity);
            Grid.SetRow(controls.Item1, row);
            Grid.SetColumn(controls.Item1, column);
            container.Children.Add(controls.Item1);
            Grid.SetRow(controls.Item2, row);
            Grid.SetColumn(controls.Item2, column2);
            container.Children.Add(controls.Item2);
        }
    }
}
