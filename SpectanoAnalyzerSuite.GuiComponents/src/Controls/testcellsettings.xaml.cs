/*
 * Builds the settings view for the test cell chosen in the SelectTestCell list. Once loaded, it
 * wraps the general settings manager's test cell settings in a TestCellSettingsDataContext and
 * draws the selected cell, and each later selection redraws it. Drawing removes the previous
 * cell's generated grid rows, orders the cell's annotated setting properties by DisplayPosition
 * and routes them by DisplayCategory. General categories become label and control rows, BottomInfo
 * entries become wrapped text, and other categories are not shown here. An image row with any
 * vacuum capacitance formulas follows, and the cell's settings are validated last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.GuiComponents.Helper;
using SpectanoAnalyzerSuite.TestCells.Common;
using WpfMath.Controls;
using TextBlock = System.Windows.Controls.TextBlock;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Common control for every TestCell.")]
	public partial class TestCellSettings : UserControl, IAdvancedAccess
	{
		#region Properties

        public static readonly DependencyProperty IsChangeableProperty = DependencyProperty.Register("IsChangeable", typeof(bool), typeof(TestCellSettings), new PropertyMetadata(false));

        /// <summary>Gets the spectano app.</summary>
        /// <value>The spectano application.</value>
        private ISpectanoApp SpectanoApp { get; }

        public bool IsChangeable
        {
            get
            {
                return (bool)GetValue(IsChangeableProperty);
            }

            set
            {
                SetValue(IsChangeableProperty, value);
            }
        }
	    #endregion

		public TestCellSettings(ISpectanoApp spectanoApp)
		{
			SpectanoApp = spectanoApp;
			InitializeComponent();
			// Loaded can fire more than once for a WPF element, and each time a fresh data context
			// is created and the selected cell is drawn again.
			Loaded += (s, e) => {
			    var globalSettingsManager = SpectanoApp.GlobalDataManager.Get<GeneralSettingsManager>();
			    Dispatcher?.Invoke(() => {
			        var context = new TestCellSettingsDataContext(globalSettingsManager.TestCellSettings, SpectanoApp);
			        DataContext = context;
			        BuildUpTestCell(context.SelectedTestCell);
			    });
			};
		}

		public void ApplyAccess(bool isChangeable)
		{
			IsChangeable = isChangeable;
		}

        private static void UpdateContainerVisibility(Grid container)
        {
            if (container.Parent is Control control)
            {
                // A grid with no rows hides its parent control; for example, a cell with no
                // parameters in the general categories leaves zero rows and collapses that
                // section. Grids whose parent is not a Control are left unchanged.
                control.Visibility = (container.RowDefinitions.Count == 0) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

		private static void CleanUpContainer(Grid container)
		{
			// Requires a non-null Tag on the grid; rows generated by this class carry that same
			// Tag, which is how they are picked out for removal.
			container.RemoveTaggedRows(container.Tag.ToString());
			UpdateContainerVisibility(container);
		}

		private static void CleanUpContainer(IEnumerable<Grid> container)
		{
			container.ToList().ForEach(CleanUpContainer);
		}

		private void BuildUpTestCell(ITestCell<ITestCellSettings> testCell)
		{
		    // clear all rows form previous test cell
		    CleanUpContainer(new[]
		    {
			    TestCellSettingsContainer,
			    ImagesContainer
		    });

		    // A null cell, for example from a selection that is not a test cell, leaves all
		    // generated rows removed and skips validation.
		    if (testCell == null)
		    {
			    return;
		    }

		    // OrderBy is stable, so parameters sharing a DisplayPosition keep the order in which
		    // TestCellParameters yields them.
		    var publicParameters = testCell.TestCellParameters.OrderBy(p => p.Item2.DisplayPosition).ToList();

		    // clean up testcell container
		    TestCellSettingsContainer.RemoveTaggedRows(TestCellSettingsContainer.Tag.ToString());
		    // The parameters placed in no section (DisplayCategories.None) and those in the sections
		    // the cells' own settings use make up the general list.
		    var settingsCategories = new[] { DisplayCategories.None, DisplayCategories.Measurement, DisplayCategories.Meta, DisplayCategories.CylindricalElectrode, DisplayCategories.Electrodes, DisplayCategories.Inputs };
		    // Each matching parameter appends one new grid row, so rows appear on screen in
		    // DisplayPosition order.
		    publicParameters.Where(a => settingsCategories.Contains(a.Item2.DisplayCategory)).ToList().ForEach(p => BuildUpParameterRow(TestCellSettingsContainer, testCell, p));

		    // The bottom panel holds only generated text blocks, so it is emptied entirely rather
		    // than by tag.
		    BottomInfoContainer.Children.Clear();
		    publicParameters.Where(a => a.Item2.DisplayCategory.Equals(DisplayCategories.BottomInfo)).ToList().ForEach(p => BuildUpBottomInformation(BottomInfoContainer, testCell, p));

            UpdateContainerVisibility(TestCellSettingsContainer);

            // add images
            BuildUpImageRow(testCell);

            testCell.Settings.Validate();
        }

        /// <summary>
        /// Adds one wrapping text block: the attribute's Name in bold, padded to end with a space,
        /// then the property's string value. The value is shown only when the attribute is a
        /// TestCellSettingBottomInformationAttribute.
        /// </summary>
        private void BuildUpBottomInformation(Panel container, ITestCell<ITestCellSettings> testCell, Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute> parameter)
        {
            var propertyInfo = parameter.Item1;
            var attribute = parameter.Item2;

            var name = attribute.Name;
            // The property is read by reflection and cast to string, so a non-string property here
            // would throw an InvalidCastException.
            var value = (string)propertyInfo.GetValue(testCell.Settings);

            var textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };

            if (!string.IsNullOrEmpty(name))
            {
                if (!name.EndsWith(" "))
                {
                    name += ' ';
                }

                textBlock.Inlines.Add(new Run(name) { FontWeight = FontWeights.Bold });
            }
            if (attribute is TestCellSettingBottomInformationAttribute bottomInformation)
            {
                // With SubscriptionStrings set, TextToRunConverter turns the value into a Span
                // whose inlines are added to the text block; a null result adds nothing.
                if (!string.IsNullOrEmpty(bottomInformation.SubscriptionStrings))
                {
                    var converter = new TextToRunConverter(bottomInformation.SubscriptionStrings, bottomInformation.HyperLinkPlaceHolder, bottomInformation.NavigationUri, bottomInformation.NavigationUriShortText);
                    var content = (Span)converter.Convert(value, typeof(Span), null, System.Globalization.CultureInfo.CurrentCulture);
                    if (content != null)
                    {
                        content.Inlines.ToList().ForEach(r => textBlock.Inlines.Add(r));
                    }
                }
                else if(!string.IsNullOrEmpty(bottomInformation.HyperLinkPlaceHolder) && value.IndexOf(bottomInformation.HyperLinkPlaceHolder, StringComparison.Ordinal) >= 0)
                {
                    // Only the first placeholder occurrence becomes a hyperlink. For value "see
                    // [link] here" with placeholder "[link]", beforeInd is 4, the text splits into
                    // "see " and " here", and the link sits between them. Later occurrences stay
                    // as plain text in afterString.
                    int beforeInd = value.IndexOf(bottomInformation.HyperLinkPlaceHolder, StringComparison.Ordinal);
                    var beforeString = value.Substring(0, beforeInd);
                    var afterString = value.Substring(beforeInd + bottomInformation.HyperLinkPlaceHolder.Length);
                    textBlock.Inlines.Add(beforeString);
                    var hyperLink = bottomInformation.NavigationUri.ToHyperLink(bottomInformation.NavigationUriShortText);
                    textBlock.Inlines.Add(hyperLink);
                    textBlock.Inlines.Add(afterString);
                }
                else
                {
                    textBlock.Inlines.Add(value);
                }

            }

            container.Children.Add(textBlock);
        }

		private void BuildUpParameterRow(Grid container, ITestCell<ITestCellSettings> testCell, Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute> parameter)
		{
			var propertyInfo = parameter.Item1;
			var attribute = parameter.Item2;

			// The new row's index equals the row count before the add; with 3 existing rows, the
			// label and control go to row 3.
			int currentRowNumber = container.RowDefinitions.Count;
			int columnForLabel = 0;
			int columnForControl = 1;

			// Auto height sizes the row to its content. Tagging the row with the container's Tag
			// marks it for RemoveTaggedRows on the next redraw.
			var grid = new RowDefinition { Height = new GridLength(0d, GridUnitType.Auto) };
			container.RowDefinitions.Add(grid);
			grid.Tag = container.Tag;

            // The attribute builds the pair: Item1 is placed in column 0 as the label and Item2 in
            // column 1 as the control.
            var tuple = attribute.BuildUpControls(propertyInfo.Name, testCell.Settings);

            Grid.SetRow(tuple.Item1, currentRowNumber);
            Grid.SetColumn(tuple.Item1, columnForLabel);
            container.Children.Add(tuple.Item1);

            Grid.SetRow(tuple.Item2, currentRowNumber);
            Grid.SetColumn(tuple.Item2, columnForControl);
            container.Children.Add(tuple.Item2);
		}

		private void BuildUpImageRow(ITestCell<ITestCellSettings> testCell)
		{
			// Earlier generated image rows are removed first, so repeated redraws do not stack
			// image rows.
			ImagesContainer.RemoveTaggedRows(ImagesContainer.Tag.ToString());
			var currentRowNumber = ImagesContainer.RowDefinitions.Count;
			var grid = new RowDefinition();
			ImagesContainer.RowDefinitions.Add(grid);
			grid.Tag = ImagesContainer.Tag;

			var offset = 15d;
			var panel = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(10, offset, 0, 10)
			};

            // create image
            var image = new Image
            {
                Source = testCell.Image,
                MaxWidth = 300
            };
			// Cells of type Other get a narrower image: 200 instead of 300 units.
			if (testCell is TestCells.Others.Cells.Other)
			{
				image = new Image
				{
					Source = testCell.Image,
					MaxWidth = 200
				};
			}

            panel.Children.Add(image);

			// The formula column is added only when the cell supplies at least one formula string.
			if (testCell != null && (testCell.FormulaForCalculatingVacuumCapacitance?.Any() ?? false))
			{
				var stackPanel = new StackPanel
				{
					Orientation = Orientation.Vertical,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(20, 0, 0, 0)
				};

				var lastElement = testCell.FormulaForCalculatingVacuumCapacitance.Last();
				// Each LaTeX string becomes a FormulaControl stacked vertically; every formula
				// except one equal to the last gets a 10 unit bottom margin as spacing.
				testCell.FormulaForCalculatingVacuumCapacitance.ForEach(f => stackPanel.Children.Add(PrepareFormulaControl(f, f.Equals(lastElement))));

				panel.Children.Add(stackPanel);
			}

			Grid.SetRow(panel, currentRowNumber);
			Grid.SetColumn(panel, 0);
			Grid.SetColumnSpan(panel, 4);

			ImagesContainer.Children.Add(panel);
		}

		private FormulaControl PrepareFormulaControl(string latexRepresentation, bool isLastElement)
		{
			return new FormulaControl
			{
				Formula = latexRepresentation,
				Scale = 16d,
				Margin = new Thickness(0, 0, 0, (isLastElement ? 0 : 10))
			};
		}

		private void SelectedTestCell_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selection that is not an ITestCell<ITestCellSettings> becomes null here and only
			// clears the view.
			BuildUpTestCell(SelectTestCell.SelectedItem as ITestCell<ITestCellSettings>);
		}
	}
}
