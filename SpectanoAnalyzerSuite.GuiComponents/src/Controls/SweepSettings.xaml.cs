using System.Windows;
using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.GuiComponents.Helper;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    /// The sweep settings screen: test mode, automatic or customized frequencies and the estimated
    /// sweep time, backed by a <see cref="SweepSettingsDataContext"/> on the sweep settings of the
    /// open file.
    /// </summary>
    public partial class SweepSettings : UserControl, IAdvancedAccess
    {
        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register(nameof(IsChangeable), typeof(bool), typeof(SweepSettings), new PropertyMetadata(false));

        public SweepSettings(ISpectanoApp spectanoApp)
        {
            InitializeComponent();
            // The data context is built on Loaded, so the screen follows the sweep settings of the
            // file open at that time; a new one is built only when the file brought other settings.
            Loaded += (s, e) =>
            {
                var sweepSettings = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true).SweepSettings;
                if ((DataContext as SweepSettingsDataContext)?.SweepSettings != sweepSettings)
                {
                    DataContext = new SweepSettingsDataContext(spectanoApp, sweepSettings);
                }
            };
        }

        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        public void ApplyAccess(bool isChangeable)
        {
            IsChangeable = isChangeable;
        }
    }
}
