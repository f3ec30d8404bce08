namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    using System.Linq;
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
            var style = new Style(control.GetType());
            var trigger = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };

            trigger.Setters.Add(new Setter(UIElement.OpacityProperty, 0.5));
            style.Triggers.Add(trigger);

            control.Style = style;
        }

        /// <summary>
        /// Removes the rows whose Tag reads <paramref name="tag"/> together with the elements placed
        /// in them; the elements of the rows below move up.
        /// </summary>
        public static void RemoveTaggedRows(this Grid grid, string tag)
        {
            for (var row = grid.RowDefinitions.Count - 1; row >= 0; row--)
            {
                if (grid.RowDefinitions[row].Tag?.ToString() != tag)
                {
                    continue;
                }

                foreach (var element in grid.Children.OfType<UIElement>().ToList())
                {
                    var elementRow = Grid.GetRow(element);
                    if (elementRow == row)
                    {
                        grid.Children.Remove(element);
                    }
                    else if (elementRow > row)
                    {
                        Grid.SetRow(element, elementRow - 1);
                    }
                }

                grid.RowDefinitions.RemoveAt(row);
            }
        }
    }
}
