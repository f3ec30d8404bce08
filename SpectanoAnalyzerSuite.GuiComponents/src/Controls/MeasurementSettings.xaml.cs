/*
 * Shows the settings of one measurement by building a MeasurementDataContext from the app's global
 * data manager and assigning it as this control's DataContext. ApplyAccess pushes one changeable
 * flag to the control and to its four setting sections declared in XAML. Dispose disposes the data
 * context when it is a MeasurementDataContext and drops the measurement reference. A flag makes
 * every call after the first do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.GuiComponents.Helper;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    public partial class MeasurementSettings : UserControl, IDisposable, IAdvancedAccess
    {


        public static readonly DependencyProperty IsChangeableProperty = DependencyProperty.Register(nameof(IsChangeable), typeof(bool), typeof(MeasurementSettings), new PropertyMetadata(default(bool)));
        public bool IsChangeable
        {
            get => (bool)GetValue(IsChangeableProperty);
            set => SetValue(IsChangeableProperty, value);
        }

        private bool disposed = false;
        public Measurement Measurement { get; private set; }

        public MeasurementSettings(ISpectanoApp spectanoApp, Measurement measurement) : base()
        {

            InitializeComponent();
            // The registered default of IsChangeable is false, so it is raised to true here to
            // start the control editable until ApplyAccess says otherwise.
            IsChangeable = true;
            Measurement = measurement;
            UpdateDataContext(spectanoApp, measurement, spectanoApp.GlobalDataManager.File);

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


   
        /// <summary>
        /// Besides this control's own flag, each child section is given the same value directly, so
        /// the children and the parent change together.
        /// </summary>
        public void ApplyAccess(bool isChangeable)
        {
            IsChangeable = isChangeable;
            GeneralMeasurementSettings.IsChangeable = isChangeable;
            PdcSettings.IsChangeable = isChangeable;
            FdsSettings.IsChangeable = isChangeable;
            PreMeasurementChecks.IsChangeable = isChangeable;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before any cleanup, so a repeated or re-entrant Dispose call skips
            // the body.
            if (!disposed)
            {
                disposed = true;

                // With disposing false nothing is released.
                if (disposing)
                {
                    (DataContext as MeasurementDataContext)?.Dispose();
                    Measurement = null;
                }
            }
        }

        /// <summary>
        /// The test-cell settings are read from spectanoApp.GlobalDataManager.File, while the file
        /// parameter goes to the data context; the constructor passes that same container for both.
        /// </summary>
        private void UpdateDataContext(ISpectanoApp spectanoApp, Measurement measurement, IFileContainer file)
        {
            var measurementsManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);
            var testCellSettingsManager = spectanoApp.GlobalDataManager.File.GetFile<Common.Settings.TestCellSettings>();
            DataContext = new MeasurementDataContext(measurementsManager.SweepSettings, measurement, testCellSettingsManager, file, spectanoApp);
            measurementsManager.Validate();
        }
    }
}
