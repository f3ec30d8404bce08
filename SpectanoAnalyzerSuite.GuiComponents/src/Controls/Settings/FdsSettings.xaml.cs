/*
 * WPF user control code-behind for FDS settings that holds one bool dependency property,
 * IsChangeable, which callers set through the IAdvancedAccess ApplyAccess method.
 */
using SpectanoAnalyzerSuite.Common.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Settings
{
    /// <summary>
    /// Interaction logic for FdsSettings.xaml
    /// </summary>
    public partial class FdsSettings : UserControl, IAdvancedAccess
    {
        public FdsSettings()
        {
            InitializeComponent();
        }

        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        /// <summary>
        /// The default metadata value is true, so the control counts as changeable until
        /// ApplyAccess passes false.
        /// </summary>
        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register("IsChangeable", typeof(bool), typeof(FdsSettings), new PropertyMetadata(true));

        public void ApplyAccess(bool isChangeable)
        {
            IsChangeable = isChangeable;
        }
    }
}
