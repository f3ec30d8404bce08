namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Chart
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SolbeLor.Tools.Common.EventManagement;
    using SolbeLor.Tools.GUI.Controls;

    using Common.DataManagement;
    using Common.DataManagement.Traces;
    using Common.Enumerations;
    using Common.Extensions;
    using Common.Helper;
    using Common.Interfaces;
    using Common.Settings;

    /// <summary>
    ///     Interaction logic for FormatChart.xaml.
    /// </summary>
    public partial class FormatChartPanel
    {
        #region Dependency Properties

        /// <summary>
        ///     The selected chart view property.
        /// </summary>
        public static readonly DependencyProperty SelectedChartViewProperty =
            DependencyProperty.Register(nameof(SelectedChartView), typeof(ChartView), typeof(FormatChartPanel), new PropertyMetadata(default(ChartView)));

        /// <summary>
        ///     The scaling visible property.
        /// </summary>
        public static readonly DependencyProperty ScalingVisibleProperty =
            DependencyProperty.Register(nameof(ScalingVisible), typeof(Visibility), typeof(FormatChartPanel), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        ///     The x axis visible property.
        /// </summary>
        public static readonly DependencyProperty XAxisVisibleProperty =
            DependencyProperty.Register(nameof(XAxisVisible), typeof(Visibility), typeof(FormatChartPanel), new PropertyMetadata(Visibility.Visible));

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the selected chart view.
        /// </summary>
        /// <value>
        ///     The selected chart view.
        /// </value>
        public ChartView SelectedChartView
        {
            get => (ChartView)this.GetValue(SelectedChartViewProperty);
            set => this.SetValue(SelectedChartViewProperty, value);
        }

        /// <summary>
        /// Gets and sets the visibility of the scaling group.
        /// </summary>
        public Visibility ScalingVisible
        {
            get
            { 
                return (Visibility) this.GetValue(ScalingVisibleProperty);
            }
            set
            {
                this.SetValue(ScalingVisibleProperty, value); 
            }
        }

        /// <summary>
        /// Gets and sets the visibility of the x axis controls.
        /// </summary>
        public Visibility XAxisVisible
        {
            get
            {
                return (Visibility) this.GetValue(XAxisVisibleProperty);
            }
            set
            {
                this.SetValue(XAxisVisibleProperty, value);
            }
        }

        #endregion

        #region Data

        private readonly MeasurementsManager                                                             measurementsManager;
        private readonly ChartSettings                                                              chartSettings;
        private readonly GlobalPropertyChangedEventHandler chartSettingsPropertyChangedHandler;
        private          AxisSettings                                               currentAxisSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatChartPanel" /> class.
        /// </summary>
        public FormatChartPanel(ISpectanoApp spectanoApp, ChartView view)
        {
            this.InitializeComponent();
            this.SelectedChartView = view;
            this.ScalingVisible = Visibility.Visible;
            // Without a data manager the panel stays unbound, with no settings, subscriptions or
            // DataContext.
            if (spectanoApp.GlobalDataManager == null)
            {
                return;
            }

            this.measurementsManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);
            // Main edits ChartSettings and every other view edits ReferenceChartSettings.
            // SetAutoOptimize makes the same choice.
            this.chartSettings       = this.SelectedChartView == ChartView.Measurement ? this.measurementsManager.ChartSettings : this.measurementsManager.ReferenceChartSettings;

            // The instance is cached so the handler can later be removed from the same object
            // after CurrentAxisSettings is replaced.
            this.currentAxisSettings = this.chartSettings.CurrentAxisSettings;
            
            this.chartSettings.PropertyChanged += this.ChartSettings_PropertyChanged;
            this.chartSettingsPropertyChangedHandler = new GlobalPropertyChangedEventHandler(this, this.CurrentAxisSettings_PropertyChanged, CommonDefinitions.DefaultEventPriority / 5, false);
            this.currentAxisSettings.PropertyChangedWithPriority.Subscribe(this.chartSettingsPropertyChangedHandler);

            this.SetXAxisVisibility();
            // XAML paths bind against chartSettings. ScalingVisible and XAxisVisible bind by
            // ElementName instead, so they do not depend on this.
            this.DataContext                                = this.chartSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the visibility of the x axis (and of the right y axis range) and the x axis unit.
        /// </summary>
        private void SetXAxisVisibility()
        {
            // The X scale box and the X range group are shown only for time-based or Nyquist
            // views.
            this.XAxisVisible = this.chartSettings.DataResultView.IsTimeBasedType() || this.chartSettings.DataResultView.IsOfTypeNyquist()
                                ? Visibility.Visible
                                : Visibility.Collapsed;
            this.GroupBoxRightYMinMax.Visibility = this.chartSettings.DataResultView.SupportsTwoAxes() ? Visibility.Visible : Visibility.Collapsed;
            this.XMinValue.Unit = this.XMinValueLog.Unit = this.XMaxValue.Unit = this.XMaxValueLog.Unit = this.chartSettings.DataResultView.GetXAxisUnit();
        }

        #endregion

        #region EventHandling
        
        /// <summary>
        /// Handles the PropertyChanged event of the ChartSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ChartSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.chartSettings.DataResultView))
            {
                this.SetXAxisVisibility();
            }

            if (e.PropertyName == nameof(this.chartSettings.CurrentAxisSettings))
            {
                // Unsubscribe from the old settings before swapping, or the old object keeps
                // calling this handler. The resync then makes the new settings follow the current
                // result view.
                this.currentAxisSettings.PropertyChangedWithPriority.Remove(this.chartSettingsPropertyChangedHandler);
                this.currentAxisSettings = this.chartSettings.CurrentAxisSettings;
                this.currentAxisSettings.PropertyChangedWithPriority.Subscribe(this.chartSettingsPropertyChangedHandler);
                this.SynchronizeYResultScale();
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the CurrentAxisSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void CurrentAxisSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the left Y scale triggers a resync. In the Nyquist case the sync
            // writes YAxisResultScale itself, which can call back here with the same Linear
            // values.
            if (e.PropertyName == nameof(this.chartSettings.CurrentAxisSettings.YAxisResultScale))
            {
                this.SynchronizeYResultScale();
            }
        }

        /// <summary>
        /// Updates the setting of yAxisRightResultScale
        /// </summary>
        private void SynchronizeYResultScale()
        {
            // The first matching branch wins. Nyquist forces both axes to Linear. Time-based and
            // other views make the right axis follow the left. The impedance and admittance views with
            // their phase force only the right axis to Linear.
            var resultView = this.chartSettings.DataResultView;
            if (resultView.IsOfTypeNyquist())
            {
                this.chartSettings.CurrentAxisSettings.YAxisRightResultScale = ResultScale.Linear;
                this.chartSettings.CurrentAxisSettings.YAxisResultScale = ResultScale.Linear;
            }
            else if (resultView.IsTimeBasedType())
            {
                this.chartSettings.CurrentAxisSettings.YAxisRightResultScale = this.chartSettings.CurrentAxisSettings.YAxisResultScale;
            }
            else if (resultView == ResultView.BodeZPhase || resultView == ResultView.BodeYPhase)
            {
                this.chartSettings.CurrentAxisSettings.YAxisRightResultScale = ResultScale.Linear;
            }
            else
            {
                this.chartSettings.CurrentAxisSettings.YAxisRightResultScale = this.chartSettings.CurrentAxisSettings.YAxisResultScale;
            }
        }

        /// <summary>
        /// Sets auto optimize for the selected chart view.
        /// </summary>
        private void SetAutoOptimize(bool enabled)
        {
            // AutoOptimizeSingleParameter is cleared together with the flag on the same settings
            // object.
            if (this.SelectedChartView == ChartView.Measurement)
            {
                this.measurementsManager.ChartSettings.AutoOptimize                = enabled;
                this.measurementsManager.ChartSettings.AutoOptimizeSingleParameter = null;
            }
            else
            {
                this.measurementsManager.ReferenceChartSettings.AutoOptimize                = enabled;
                this.measurementsManager.ReferenceChartSettings.AutoOptimizeSingleParameter = null;
            }
        }
        
        /// <summary>
        /// Handles GotKeyboardFocus-Events of the y-axis UpDowns.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void UpDownY_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focusing any range box turns auto-optimize off, so the value being typed is not
            // overwritten.
            this.SetAutoOptimize(false);
        }

        /// <summary>
        /// Handles GotKeyboardFocus-Events of the x-axis UpDowns.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void UpDownX_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.SetAutoOptimize(false);
        }
        
        /// <summary>
        /// Handles LostKeyboardFocus-Events of the y-axis UpDowns.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void UpDownY_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles LostKeyboardFocus-Events of the x-axis UpDowns.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void UpDownX_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        #endregion
    }
}
