/*
 * WPF user control code-behind for PDC settings with a single bool dependency property,
 * IsChangeable, that the IAdvancedAccess ApplyAccess method writes.
 */
using SpectanoAnalyzerSuite.Common.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Settings
{
    /// <summary>
    /// Interaction logic for PdcSettings.xaml
    /// </summary>
    public partial class PdcSettings : UserControl, IAdvancedAccess
    {
        public PdcSettings()
        {
            InitializeComponent();
        }

        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        /// <summary>
        /// Registered with PdcSettings as owner, so it is a separate property from the same-named
        /// ones on the other settings controls; its default is true.
        /// </summary>
        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register("IsChangeable", typeof(bool), typeof(PdcSettings), new PropertyMetadata(true));

        public void ApplyAccess(bool isChangeable)
        {
            IsChangeable = isChangeable;
        }
    }
}
