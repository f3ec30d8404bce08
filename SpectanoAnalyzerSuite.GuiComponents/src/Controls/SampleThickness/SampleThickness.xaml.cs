/*
 * Builds, in a WPF grid, the rows that show and edit the sample thickness parameters held by the
 * measurement settings. The rows are built once at construction and rebuilt whenever the thickness
 * object raises AttributeChanged. Each rebuild removes the previously tagged rows, adds a header
 * row for disk samples that have header text, then appends one row per visible parameter of the
 * SampleThickness display category in display-position order. Each parameter row gets its two
 * controls from the parameter's attribute, plus a tool tip and an information element when a
 * description exists for the property.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.GuiComponents.Helper;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.SampleThickness
{
    using MeasurementSettings = SpectanoAnalyzerSuite.Common.Settings.MeasurementSettings;
    using TextBlock = System.Windows.Controls.TextBlock;

    /// <summary>
    /// Interaction logic for SampleThickness.xaml
    /// </summary>
    public partial class SampleThickness
    {
        public SampleThicknessBase Thickness { get; private set; }

        public MeasurementSettings MeasurementSettings { get; }

        public SampleThickness(MeasurementSettings measurementSettings)
        {
            MeasurementSettings = measurementSettings;
            Thickness = measurementSettings.SampleThickness;

            // InitializeComponent must run before the first build so that SampleThicknessContainer
            // exists when rows are added to it.
            InitializeComponent();
            InitializeSampleThickness();
            // Rebuilding on AttributeChanged keeps the grid in step when parameter visibility or
            // positions change.
            Thickness.AttributeChanged += (sender, args) => InitializeSampleThickness();
        }

        private void InitializeSampleThickness()
        {
            var parameters = Thickness.SampleThicknessParameters.Where(p =>
            {
                return p.Item2.IsVisible;
            }).OrderBy(p => p.Item2.DisplayPosition).ToList();

            // Every row added below is tagged with the container's Tag, so this call clears the
            // rows of the last build and repeated rebuilds do not stack duplicates.
            SampleThicknessContainer.RemoveTaggedRows(SampleThicknessContainer.Tag.ToString());

            BuildUpHeaderRow(SampleThicknessContainer, Thickness);

            // The category filter runs on the list that is already visible-only and ordered, so
            // rows are appended in DisplayPosition order.
            parameters.Where(a => a.Item2.DisplayCategory.Equals(DisplayCategories.SampleThickness)).ToList()
                .ForEach(p => BuildUpParameterRow(SampleThicknessContainer, p));
        }

        private void BuildUpHeaderRow(Grid container, SampleThicknessBase sampleThickness)
        {
            // The header is added only for a DiskSampleThickness with non-empty header text;
            // otherwise no row is added.
            if (sampleThickness is DiskSampleThickness diskSampleThickness
                && !string.IsNullOrEmpty(diskSampleThickness.PositionsHeaderText))
            {

                // The next free row index is the current row count, so with 4 existing rows the
                // header lands at index 4.
                var row = container.RowDefinitions.Count;
                const int column = 0;
                var maxColumns = container.ColumnDefinitions.Count;
                // The header spans from column 0 to the last column; with 4 columns the span is 4.
                var columnSpan = maxColumns - column;

                var rowDef = new RowDefinition
                { Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto) };
                container.RowDefinitions.Add(rowDef);
                rowDef.Tag = container.Tag;

                var header = new TextBlock
                {
                    Padding = new Thickness(0),
                    Text = diskSampleThickness.PositionsHeaderText
                };

                Grid.SetRow(header, row);
                Grid.SetColumn(header, column);
                Grid.SetColumnSpan(header, columnSpan);
                container.Children.Add(header);
            }
        }

        private void BuildUpParameterRow(Grid container, Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute> parameter)
        {
            var prop = parameter.Item1;
            var attribute = parameter.Item2;
            var row = container.RowDefinitions.Count;
            const int column = 0;
            // The label goes in column 0 and the value control in column 2, and column 3 is left
            // for the information element.
            const int column2 = 2;
            const int column_information = 3;

            var rowDef = new RowDefinition { Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto) };
            container.RowDefinitions.Add(rowDef);
            rowDef.Tag = container.Tag;

            var controls = attribute.BuildUpControls(prop.Name, Thickness);
            Grid.SetRow(controls.Item1, row);
            Grid.SetColumn(controls.Item1, column);
            container.Children.Add(controls.Item1);
            Grid.SetRow(controls.Item2, row);
            Grid.SetColumn(controls.Item2, column2);
            container.Children.Add(controls.Item2);

            var descriptors = Thickness.SampleThicknessDescriptions;
            // Descriptions are matched by PropertyInfo equality; the result is null when the
            // property has none.
            var descriptionAttributeForProperty = descriptors.FirstOrDefault(d => d.Item1.Equals(prop));
            // This is the type of the property named by the description's ToolTipBindingPath; it
            // is null when there is no description or no property with that name.
            var propType = Thickness.SampleThicknessProperties
               .FirstOrDefault(d => descriptionAttributeForProperty != null && d.Name.Equals(descriptionAttributeForProperty.Item2.ToolTipBindingPath))?.PropertyType;

            // Without a description the row holds only the two controls.
            if (descriptionAttributeForProperty != null)
            {
                controls.Item1.BuildUpToolTipFromDescription(descriptionAttributeForProperty.Item2, Thickness, propType);
                controls.Item2.BuildUpInformationFromDescription(descriptionAttributeForProperty.Item2, Thickness, container, row, column_information);
            }
        }
    }
}
