// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
namespace Arction.Wpf.Charting.Axes
{
    public enum ScaleType
    {
        Linear,
        Logarithmic
    }

    public enum AxisValueType
    {
        Number,
        Time
    }

    public enum LogLabelsType
    {
        AllDecades,
        PowOf10Ticks
    }

    public enum XAxisScrollMode
    {
        None,
        Scrolling
    }

    public enum CustomTickStyle
    {
        Left,
        Right
    }
}
