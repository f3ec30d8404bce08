/*
 * WPF user control code-behind for pre-measurement checks that keeps an IsChangeable bool
 * dependency property, driven by callers through IAdvancedAccess.ApplyAccess.
 */
using System.Windows;
using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common.Interfaces;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Settings
{
    /// <summary>
    /// Interaction logic for PreMeasurementChecks.xaml
    /// </summary>
    public partial class PreMeasurementChecks : UserControl, IAdvancedAccess
    {
        public PreMeasurementChecks()
        {
            InitializeComponent();
        }

        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register("IsChangeable", typeof(bool), typeof(PreMeasurementChecks), new PropertyMetadata(true));

        /// <summary>
        /// Writes through the dependency property rather than a plain field, so WPF raises change
        /// notification for IsChangeable; before any call its value is true.
        /// </summary>
        public void ApplyAccess(bool isChangeable)
        {
            IsChangeable = isChangeable;
        }
    }
}
