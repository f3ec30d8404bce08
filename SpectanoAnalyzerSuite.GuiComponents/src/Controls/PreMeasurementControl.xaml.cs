/*
 * Displays the state of pre-measurement checks through six dependency properties: main and
 * additional text, a nullable progress value, the current check's name and info, and a collection
 * of past checks. The owner sets these properties and the XAML binds to them. The constructor
 * makes the control its own DataContext, which is what lets those bindings find the properties
 * without naming a source.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.GuiComponents.Helper;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    /// Interaktionslogik für PreMeasurementControl.xaml
    /// </summary>
    public partial class PreMeasurementControl : UserControl
    {

        public static readonly DependencyProperty MainTextProperty = DependencyProperty.Register(nameof(MainText), typeof(string), typeof(PreMeasurementControl), new PropertyMetadata(null));
        public string MainText
        {
            get => (string)GetValue(MainTextProperty);
            set => SetValue(MainTextProperty, value);
        }

        /// <summary>
        /// No range or coercion is registered, so any double, including a negative one, is
        /// accepted, as is null, which is also the default.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(nameof(Progress), typeof(double?), typeof(PreMeasurementControl), new PropertyMetadata(null));
        public double? Progress
        {
            get => (double?)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public static readonly DependencyProperty AdditionalTextProperty = DependencyProperty.Register(nameof(AdditionalText), typeof(string), typeof(PreMeasurementControl), new PropertyMetadata(null));
        public string AdditionalText
        {
            get => (string)GetValue(AdditionalTextProperty);
            set => SetValue(AdditionalTextProperty, value);
        }

        public static readonly DependencyProperty CurrentCheckNameProperty = DependencyProperty.Register(nameof(CurrentCheckName), typeof(string), typeof(PreMeasurementControl), new PropertyMetadata(null));
        public string CurrentCheckName
        {
            get => (string)GetValue(CurrentCheckNameProperty);
            set => SetValue(CurrentCheckNameProperty, value);
        }

        public static readonly DependencyProperty CurrentCheckInfoProperty = DependencyProperty.Register(nameof(CurrentCheckInfo), typeof(string), typeof(PreMeasurementControl), new PropertyMetadata(null));
        public string CurrentCheckInfo
        {
            get => (string)GetValue(CurrentCheckInfoProperty);
            set => SetValue(CurrentCheckInfoProperty, value);
        }

        /// <summary>
        /// The default is null, not an empty collection, so the owner has to assign one. Items
        /// added later to the same ObservableCollection reach bindings without setting the property
        /// again.
        /// </summary>
        public static readonly DependencyProperty PastChecksProperty = DependencyProperty.Register(nameof(PastChecks), typeof(ObservableCollection<PreMeasurementCheck>), typeof(PreMeasurementControl), new PropertyMetadata(null));
        public ObservableCollection<PreMeasurementCheck> PastChecks
        {
            get => (ObservableCollection<PreMeasurementCheck>)GetValue(PastChecksProperty);
            set => SetValue(PastChecksProperty, value);
        }



        public PreMeasurementControl()
        {
            InitializeComponent();
            // This replaces any DataContext inherited from a parent. A binding written on this
            // control's own properties from outside therefore resolves against the control itself
            // unless it names an explicit source.
            DataContext = this;
        }
    }
}
