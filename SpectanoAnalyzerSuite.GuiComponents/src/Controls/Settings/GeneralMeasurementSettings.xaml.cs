/*
 * WPF user control code-behind for general measurement settings that exposes IsChangeable as a
 * bool dependency property, set from outside through IAdvancedAccess.ApplyAccess.
 */
using SpectanoAnalyzerSuite.Common.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Settings
{
    /// <summary>
    /// Interaction logic for GeneralMeasurementSettings.xaml
    /// </summary>
    public partial class GeneralMeasurementSettings : UserControl, IAdvancedAccess
    {
        public GeneralMeasurementSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keep this wrapper a bare GetValue/SetValue pair, because WPF bindings and styles write
        /// the dependency property directly and never run extra logic placed here.
        /// </summary>
        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register("IsChangeable", typeof(bool), typeof(GeneralMeasurementSettings), new PropertyMetadata(true));

        public void ApplyAccess(bool isChangeable)
        {
            IsChangeable = isChangeable;
        }
    }
}
