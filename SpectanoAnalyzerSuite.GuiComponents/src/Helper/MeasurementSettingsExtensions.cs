using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common.Settings;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    /// <summary>
    /// Picks the sample-thickness view of the measurement settings.
    /// </summary>
    public static class MeasurementSettingsExtensions
    {
        /// <summary>
        /// The panel that edits the settings' sample thickness, or null while they hold none.
        /// </summary>
        public static Control GetVisualRepresentation(this MeasurementSettings measurementSettings)
        {
            return measurementSettings.SampleThickness == null
                ? null
                : new Controls.SampleThickness.SampleThickness(measurementSettings);
        }
    }
}
