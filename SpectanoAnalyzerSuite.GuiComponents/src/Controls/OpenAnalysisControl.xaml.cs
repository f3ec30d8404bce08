/*
 * A control whose hyperlink handler passes the clicked link's absolute URI to Process.Start, marks
 * the navigation handled and then records an open-analysis telemetry event.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using static SpectanoAnalyzerSuite.Common.Telemetry.EventTracking;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    /// Interaktionslogik für OpenAnalysisControl.xaml
    /// </summary>
    public partial class OpenAnalysisControl : UserControl
    {

        public OpenAnalysisControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The telemetry call is reached only if Process.Start returns without throwing.
        /// </summary>
        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
            SpectanoAnalyzerSuite.Common.Telemetry.EventTracking.Common.OpenAnalysis();
        }
    }
}
