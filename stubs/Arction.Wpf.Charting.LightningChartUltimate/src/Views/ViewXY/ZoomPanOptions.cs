// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
namespace Arction.Wpf.Charting.Views.ViewXY
{
    public enum MouseButtonAction
    {
        None,
        Zoom,
        Pan,
        Rectangle
    }

    public enum MouseWheelZooming
    {
        Off,
        Horizontal,
        Vertical
    }

    public enum AxisMouseWheelAction
    {
        None,
        ZoomMain
    }

    public enum RightToLeftZoomActionXY
    {
        ZoomOut,
        ZoomMiddle
    }

    public enum ViewAspectRatio
    {
        Off,
        None,
        FixByManualAspectRatioWH
    }

    public enum XYAxisGridStrips
    {
        None,
        X,
        Y,
        Both
    }

    public enum YAxisAutoPlacement
    {
        AllLeft,
        RightLeftAltRight
    }

    /// <summary>The aspect ratio the view keeps while zooming.</summary>
    public class AspectRatioOptions
    {
        public ViewAspectRatio AspectRatio { get; set; } = ViewAspectRatio.Off;

        public double ManualAspectRatioWH { get; set; } = 1;
    }

    /// <summary>How the user zooms and pans the view with mouse and keys.</summary>
    public class ZoomPanOptions
    {
        public MouseButtonAction LeftMouseButtonAction { get; set; } = MouseButtonAction.Zoom;

        public MouseButtonAction RightMouseButtonAction { get; set; } = MouseButtonAction.Pan;

        public MouseWheelZooming MouseWheelZooming { get; set; } = MouseWheelZooming.Horizontal;

        public AxisMouseWheelAction AxisMouseWheelAction { get; set; } = AxisMouseWheelAction.ZoomMain;

        public RightToLeftZoomActionXY RightToLeftZoomAction { get; set; } = RightToLeftZoomActionXY.ZoomOut;

        public bool AltEnabled { get; set; } = true;

        public bool CtrlEnabled { get; set; } = true;

        public bool ShiftEnabled { get; set; } = true;

        public AspectRatioOptions AspectRatioOptions { get; } = new AspectRatioOptions();
    }

    /// <summary>How the axes of the view are laid out.</summary>
    public class AxisLayout
    {
        public YAxisAutoPlacement YAxisAutoPlacement { get; set; } = YAxisAutoPlacement.AllLeft;

        public XYAxisGridStrips AxisGridStrips { get; set; } = XYAxisGridStrips.None;
    }
}
