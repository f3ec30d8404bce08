// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;

namespace Arction.Wpf.Charting
{
    public enum RendererDeviceType
    {
        Undefined,
        AutoPreferD11,
        Hardware,
        HardwareLimitedPowerOld,
        SoftwarePlusBitmap
    }

    public enum FontsRenderingQuality
    {
        Default,
        High
    }

    /// <summary>What the render device can do; no device is created here, so Created stays false.</summary>
    public class RenderDeviceInfo
    {
        public bool Created { get; set; }

        public bool D2Dv11Supported { get; set; }

        public Lazy<uint> MaxAntiAliasLevel { get; set; }
    }

    /// <summary>Chart-wide options.</summary>
    public class ChartOptions
    {
        public bool FallbackWpfImagePresentation { get; set; } = true;
    }

    /// <summary>
    /// How the chart is to be rendered. The line antialiasing values are kept as the caller's own
    /// enumeration values.
    /// </summary>
    public class RenderOptionsCommon
    {
        public RendererDeviceType DeviceType { get; set; } = RendererDeviceType.AutoPreferD11;

        public FontsRenderingQuality FontsQuality { get; set; }

        public Enum LineAAType2D { get; set; }

        public uint AntiAliasLevel { get; set; } = 4;

        public RenderOptionsViewXY ViewXY { get; } = new RenderOptionsViewXY();
    }

    /// <summary>Render options of the XY view.</summary>
    public class RenderOptionsViewXY
    {
        public Enum LineSeriesEnhancedAntiAliasing { get; set; }
    }
}
