namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    using System.Windows;
    using System.Windows.Controls;
 
    /// <summary>
    /// Control extension code for setting a common disabled style
    /// for controls.
    /// </summary>
    public static class ControlsExtensions
    {
        /// <summary>
        /// Sets the FrameworkElements style to a disabled style with opacity
        /// set to 0.5 if the control is disabled.
        /// </summary>
        /// <param name="control">FrameworkElement.</param>
        public static void ApplyDisabledStyle(this FrameworkElement control)
        {
            // The new style replaces any existing style on the control. Opacity drops to 0.5 only
            // while IsEnabled is false and returns when it is re-enabled.
            var style = new Style(typeof(Image));
            var trigger = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };

            trigger.Setters.Add(new Setter(UIElement.OpacityProperty, 0.5));
            style.Triggers.Add(trigger);

            control.Style = style;
        }
    }
}
