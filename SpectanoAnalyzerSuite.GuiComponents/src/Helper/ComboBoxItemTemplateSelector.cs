namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Template selector to create a different template for selected items
    /// and the item box.
    /// </summary>
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Gets or sets the data template for a selected item.
        /// </summary>
        public DataTemplate SelectedItemTemplate { get; set; }

        /// <summary>
        /// Gets or sets the default data template.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Selector to determine which template should be selected.
        /// </summary>
        /// <param name="item">Data context item.</param>
        /// <param name="container">Container.</param>
        /// <returns>DataTemplate</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var usedForSelectedItem = false;

            // A null container or one that is not a FrameworkElement falls through to
            // ItemTemplate.
            if (container is FrameworkElement element)
            {
                // determine if the container is used for a selected item
                if (element.TemplatedParent is ComboBox)
                {
                    usedForSelectedItem = true;
                }
            }

            if (!usedForSelectedItem)
            {
                return this.ItemTemplate;
            }

            // Either template may be unset. A null return makes WPF fall back to its default item
            // display.
            return this.SelectedItemTemplate;
        }

        #endregion // Methods
    }
}
