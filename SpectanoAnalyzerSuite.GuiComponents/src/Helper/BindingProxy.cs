namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    using System.Windows;

    /// <summary>
    /// Proxy class for binding.
    /// </summary>
    public class BindingProxy : Freezable
    {
        #region Properties

        /// <summary>
        /// Gets or sets data. 
        /// </summary>
        public object Data
        {
            // Derives from Freezable so an instance in resources inherits the DataContext.
            // Elements outside the visual tree can then bind to Data through a StaticResource.
            get => this.GetValue(DataProperty);
            set => this.SetValue(DataProperty, value);
        }

        /// <summary>
        /// Creates a new instance for freezable object.
        /// </summary>
        /// <returns>Freezable</returns>
        protected override Freezable CreateInstanceCore()
        {
            // Required by Freezable for cloning and freezing. The clone starts empty.
            return new BindingProxy();
        }

        #endregion // Properties

        #region Fields

        /// <summary>
        /// Data property.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        #endregion // Fields
    }
}
