/*
 * Offers two air reference measurements, each exposed as dependency properties with a run command,
 * a completion status and the measurement itself. Setup depends on the global data manager. The
 * constructor subscribes to its ready event and also initializes at once when the manager already
 * exists. Initialization takes the first two air reference measurements, copies their completion
 * state and follows their CompletionChanged events on the main window's dispatcher.
 * HasSecondReferenceMeasurement tracks whether the selected test cell is a disk type, and it is
 * recomputed whenever the selected test cell id changes.
 */
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    /// Interaction logic for StartAirReferenceOptions.xaml
    /// </summary>
    public partial class StartAirReferenceOptions : UserControl
    {
        /// <summary>
        /// Stored in a field, so this control keeps the subscription handler referenced for as long
        /// as the control lives.
        /// </summary>
        private readonly GlobalEventHandler globalDataManagerReadyHandler;
        private readonly ISpectanoApp spectanoApp;

        public static readonly DependencyProperty RunReferenceMeasurement1CommandProperty = DependencyProperty.Register("RunReferenceMeasurement1Command", typeof(AwaitableDelegateCommand<Measurement>), typeof(StartAirReferenceOptions), new PropertyMetadata(null));
        public AwaitableDelegateCommand<Measurement> RunReferenceMeasurement1Command
        {
            get => (AwaitableDelegateCommand<Measurement>)GetValue(RunReferenceMeasurement1CommandProperty);
            set => SetValue(RunReferenceMeasurement1CommandProperty, value);
        }

        public static readonly DependencyProperty RunReferenceMeasurement2CommandProperty = DependencyProperty.Register("RunReferenceMeasurement2Command", typeof(AwaitableDelegateCommand<Measurement>), typeof(StartAirReferenceOptions), new PropertyMetadata(null));
        public AwaitableDelegateCommand<Measurement> RunReferenceMeasurement2Command
        {
            get => (AwaitableDelegateCommand<Measurement>)GetValue(RunReferenceMeasurement2CommandProperty);
            set => SetValue(RunReferenceMeasurement2CommandProperty, value);
        }

        public static readonly DependencyProperty ReferenceMeasurement1StatusProperty = DependencyProperty.Register("ReferenceMeasurement1Status", typeof(bool), typeof(StartAirReferenceOptions), new PropertyMetadata(false));
        public bool ReferenceMeasurement1Status
        {
            get => (bool)GetValue(ReferenceMeasurement1StatusProperty);
            set => SetValue(ReferenceMeasurement1StatusProperty, value);
        }

        public static readonly DependencyProperty HasSecondReferenceMeasurementProperty = DependencyProperty.Register("HasSecondReferenceMeasurement", typeof(bool), typeof(StartAirReferenceOptions), new PropertyMetadata(false));
        public bool HasSecondReferenceMeasurement
        {
            get => (bool)GetValue(HasSecondReferenceMeasurementProperty);
            set => SetValue(HasSecondReferenceMeasurementProperty, value);
        }

        public static readonly DependencyProperty ReferenceMeasurement2StatusProperty = DependencyProperty.Register("ReferenceMeasurement2Status", typeof(bool), typeof(StartAirReferenceOptions), new PropertyMetadata(false));
        public bool ReferenceMeasurement2Status
        {
            get => (bool)GetValue(ReferenceMeasurement2StatusProperty);
            set => SetValue(ReferenceMeasurement2StatusProperty, value);
        }

        public static readonly DependencyProperty ReferenceMeasurement1Property = DependencyProperty.Register("ReferenceMeasurement1", typeof(Measurement), typeof(StartAirReferenceOptions), new PropertyMetadata(null));
        public Measurement ReferenceMeasurement1
        {
            get => (Measurement)GetValue(ReferenceMeasurement1Property);
            set => SetValue(ReferenceMeasurement1Property, value);
        }

        public static readonly DependencyProperty ReferenceMeasurement2Property = DependencyProperty.Register("ReferenceMeasurement2", typeof(Measurement), typeof(StartAirReferenceOptions), new PropertyMetadata(null));
        public Measurement ReferenceMeasurement2
        {
            get => (Measurement)GetValue(ReferenceMeasurement2Property);
            set => SetValue(ReferenceMeasurement2Property, value);
        }

        public StartAirReferenceOptions(ISpectanoApp app)
        {
            InitializeComponent();

            spectanoApp = app;
            // InitializeManagerDependentComponents runs here when the manager already exists, and
            // again on each ready event. Every run adds its own PropertyChanged and
            // CompletionChanged subscriptions.
            globalDataManagerReadyHandler = new GlobalEventHandler(this, s => InitializeManagerDependentComponents());
            spectanoApp.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);
            if (spectanoApp.GlobalDataManager != null)
                InitializeManagerDependentComponents();

            // Both properties hold the same command object. Its Measurement parameter is what can
            // tell the first run from the second.
            RunReferenceMeasurement1Command = MeasurementCommands.RunAirReferenceMeasurement;
            RunReferenceMeasurement2Command = MeasurementCommands.RunAirReferenceMeasurement;
        }

        private void InitializeManagerDependentComponents()
        {
            var measurementsManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);
            // ElementAt needs at least two measurements in the collection, otherwise it throws
            // ArgumentOutOfRangeException. The second one is fetched even when
            // HasSecondReferenceMeasurement turns out false.
            var referenceMeasurement1 = measurementsManager.AirReferenceMeasurements.Measurements.ElementAt(0);
            var referenceMeasurement2 = measurementsManager.AirReferenceMeasurements.Measurements.ElementAt(1);
            var testCellSettings = spectanoApp.GlobalDataManager.Get<SpectanoAnalyzerSuite.Common.DataManagement.GeneralSettingsManager>(true).TestCellSettings;
            HasSecondReferenceMeasurement = spectanoApp.GlobalDataManager.Get<TestCellsManager>(true).IsDiskType(testCellSettings.SelectedTestCellSettingsId);

            // Keeps HasSecondReferenceMeasurement in step when the user picks another test cell
            // after this setup.
            testCellSettings.PropertyChanged += TestCellSettings_PropertyChanged;

            // Comparing with true makes any value other than true read as not completed, including
            // null if the property is nullable.
            ReferenceMeasurement1Status = referenceMeasurement1.IsCompleted == true;
            ReferenceMeasurement2Status = referenceMeasurement2.IsCompleted == true;

            // The CompletionChanged handlers below are attached through these properties, so they
            // must be assigned first.
            ReferenceMeasurement1 = referenceMeasurement1;
            ReferenceMeasurement2 = referenceMeasurement2;

            // Dispatcher.Invoke runs the setter on the main window's dispatcher thread and blocks
            // the raising thread until it has run. The dependency property is therefore set on
            // that thread whichever thread raises the event, and args.Value == true turns null
            // into false.
            ReferenceMeasurement1.CompletionChanged += (sender, args) =>
            {
                spectanoApp.MainWindowManager.MainWindow.Dispatcher.Invoke(() => ReferenceMeasurement1Status = args.Value == true);
            };
            ReferenceMeasurement2.CompletionChanged += (sender, args) =>
            {
                spectanoApp.MainWindowManager.MainWindow.Dispatcher.Invoke(() => ReferenceMeasurement2Status = args.Value == true);
            };
        }

        /// <summary>
        /// Reads the settings again through the manager instead of using sender, then reapplies the
        /// same disk-type test as the initial setup.
        /// </summary>
        private void TestCellSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property name is ignored, so only a change of the selected test cell id
            // alters HasSecondReferenceMeasurement.
            if (e.PropertyName == nameof(Common.Settings.TestCellSettings.SelectedTestCellSettingsId))
            {
                var testCellSettings = spectanoApp.GlobalDataManager.Get<SpectanoAnalyzerSuite.Common.DataManagement.GeneralSettingsManager>(true).TestCellSettings;
                HasSecondReferenceMeasurement = spectanoApp.GlobalDataManager.Get<TestCellsManager>(true).IsDiskType(testCellSettings.SelectedTestCellSettingsId);
            }
        }


    }
}
