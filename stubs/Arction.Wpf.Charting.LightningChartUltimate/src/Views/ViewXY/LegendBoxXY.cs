// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using Arction.Wpf.Charting.SeriesXY;

namespace Arction.Wpf.Charting.Views.ViewXY
{
    public enum LegendBoxLayout
    {
        Auto,
        Grid,
        Vertical
    }

    public enum LegendBoxPositionXY
    {
        TopRight,
        RightBottom
    }

    /// <summary>The series whose legend check box was clicked, and its new state.</summary>
    public class CheckBoxStateChangedEventArgs : EventArgs
    {
        public CheckBoxStateChangedEventArgs(SeriesBaseXY series, bool isChecked)
        {
            Series = series;
            IsChecked = isChecked;
        }

        public SeriesBaseXY Series { get; }

        public bool IsChecked { get; }
    }

    /// <summary>
    /// The legend box of the XY view. CheckBoxStateChanged follows a click on a drawn check box,
    /// which this stand-in does not draw.
    /// </summary>
    public class LegendBoxXY : LegendBoxBase
    {
        public event EventHandler<CheckBoxStateChangedEventArgs> CheckBoxStateChanged;

        public LegendBoxLayout Layout { get; set; } = LegendBoxLayout.Auto;

        public LegendBoxPositionXY Position { get; set; } = LegendBoxPositionXY.TopRight;
    }
}
