/*
 * Hosts the air reference measurement settings panel. The constructor builds an
 * AirReferenceMeasurementDataContext from the shared MeasurementsManager's sweep settings, the
 * given measurements and the file's test cell settings, and sets it as the DataContext. The
 * measurements' EnableGeneralSettings flag decides whether the FDS, PDC, pre-measurement check and
 * general settings child controls are changeable. That state is applied after setup, on access
 * changes and on each change of the flag. The measurements manager is validated after setup and
 * again when a visibility change finds the control Visible.
 */
using System.ComponentModel;
using System.Windows;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.GuiComponents.Helper;
using SpectanoAnalyzerSuite.TestCells.Common;
using SolbeLor.Tools.FileManagement.Interfaces;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    /// Interaction logic for AirReferenceSettings.xaml
    /// </summary>
    public partial class AirReferenceSettings : UserControl, IAdvancedAccess
    {
        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }
        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register("IsChangeable", typeof(bool), typeof(AirReferenceSettings), new PropertyMetadata(false));


        public AirReferenceSettings(ISpectanoApp spectanoApp, AirReferenceMeasurements measurements)
        {
            InitializeComponent();
            SpectanoApp = spectanoApp;
            // Fetched before UpdateDataContext, which reads its SweepSettings and calls Validate
            // on it.
            MeasurementsManager = SpectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);
            UpdateDataContext(spectanoApp, measurements, spectanoApp.GlobalDataManager.File);
            IsVisibleChanged += AirReferenceSettings_IsVisibleChanged;
        }

        /// <summary>
        /// The child panels' state comes from the current measurements' EnableGeneralSettings; the
        /// isChangeable argument does not enter into it.
        /// </summary>
        public void ApplyAccess(bool isChangeable)
        {
            ApplyChangeableSettings();
        }

        private ISpectanoApp SpectanoApp { get; }
        private MeasurementsManager MeasurementsManager { get; }

        private void AirReferenceSettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the control's Visibility rather than the event's new value, so revalidation
            // runs on any visibility change made while Visibility is Visible.
            if (Visibility == Visibility.Visible)
            {
                MeasurementsManager.Validate();
            }
        }

        private void UpdateDataContext(ISpectanoApp spectanoApp, AirReferenceMeasurements measurements, IFileContainer file)
        {
            var testCellSettings = spectanoApp.GlobalDataManager.File.GetFile<Common.Settings.TestCellSettings>();
            var dataContext = new AirReferenceMeasurementDataContext(MeasurementsManager.SweepSettings, measurements, testCellSettings, file, spectanoApp);
            // Subscribing here means that toggling EnableGeneralSettings later updates the child
            // panels without rebuilding the data context.
            dataContext.Measurements.PropertyChanged += DataContext_PropertyChanged;
            this.DataContext = dataContext;
            ApplyChangeableSettings();
            MeasurementsManager.Validate();
        }

        private void DataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AirReferenceMeasurements.EnableGeneralSettings))
            {
                ApplyChangeableSettings();
            }
        }

        private void ApplyChangeableSettings()
        {
            // Does nothing until a data context of this type has been assigned.
            if (this.DataContext is AirReferenceMeasurementDataContext dataContext)
            {
                var enableGeneralSettings = dataContext.Measurements.EnableGeneralSettings;
                FdsSettings.IsChangeable = enableGeneralSettings;
                PdcSettings.IsChangeable = enableGeneralSettings;
                PreMeasurementChecks.IsChangeable = enableGeneralSettings;
                GeneralMeasurementSettings.IsChangeable = enableGeneralSettings;
            }
        }
    }
}
