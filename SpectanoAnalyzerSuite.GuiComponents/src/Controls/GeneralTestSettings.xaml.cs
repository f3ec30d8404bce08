/*
 * Code-behind for the general test settings view, whose DataContext exposes the shared
 * GeneralTestSettings through GeneralTestSettingsDataContext. Edit rights are set in two ways:
 * ApplyAccess sets the bindable IsChangeable flag, while SetAccessLevel enables or disables two
 * named child elements directly.
 */
using SpectanoAnalyzerSuite.Common.Interfaces;
using System.Windows;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    ///     Interactionlogic for GeneralTestSettings.xaml
    /// </summary>
    public partial class GeneralTestSettings : IAdvancedAccess
    {
        #region DependencyProperties

        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register("IsChangeable", typeof(bool), typeof(GeneralTestSettings),
                new PropertyMetadata(false));

        #endregion

        #region Constructors

        public GeneralTestSettings(ISpectanoApp spectanoApp)
        {
            InitializeComponent();

            DataContext = new GeneralTestSettingsDataContext(spectanoApp);
            // On each Loaded event, including reloads after the control is reattached, the
            // DataContext is replaced with a fresh instance, so the bindings pick up the manager's
            // current GeneralTestSettings object.
            Loaded += (s, e) =>
            {
                Dispatcher.Invoke(() =>
               {
                   var dataContext = new GeneralTestSettingsDataContext(spectanoApp);
                   DataContext = dataContext;
                   return dataContext;
               });
            };
        }

        #endregion

        #region Public Properties

        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        #endregion

        #region IAdvancedAccessMethods

        public void ApplyAccess(bool isChangeable)
        {
            IsChangeable = isChangeable;
        }

        #endregion IAdvancedAccessMethods

        /// <summary>
        /// Works independently of IsChangeable, and neither method updates the other's state.
        /// </summary>
        public void SetAccessLevel(bool allowFullAccess)
        {
            GeneralTestSettingsTestInformation.IsEnabled = allowFullAccess;
            GeneralTestSettingsTestSettings.IsEnabled = allowFullAccess;
        }
    }
}
