// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using System.Windows.Media;

namespace Arction.Wpf.Charting
{
    public enum GradientFill
    {
        Solid,
        Linear
    }

    public enum GradientFillPoint
    {
        Solid,
        Linear,
        LightEdges
    }

    public enum RectFillStyle
    {
        None,
        ColorOnly,
        GradientFill
    }

    public enum Direction
    {
        TopLeft,
        Top,
        Left
    }

    public enum LineAntialias
    {
        None,
        Normal,
        NiceQuality
    }

    public enum Shape
    {
        Rectangle,
        Square,
        Circle
    }

    public enum TextShadowStyle
    {
        None,
        DropShadow
    }

    public enum AlignmentHorizontal
    {
        Left,
        Center,
        Right
    }

    /// <summary>The fill of an area: a colour, a gradient colour and how they are mixed.</summary>
    public class Fill
    {
        public Color Color { get; set; } = Colors.White;

        public Color GradientColor { get; set; } = Colors.White;

        public GradientFill GradientFill { get; set; } = GradientFill.Linear;

        public RectFillStyle Style { get; set; } = RectFillStyle.ColorOnly;
    }

    /// <summary>A font by family name and size; the stand-in draws no text, so neither is kept.</summary>
    public class WpfFont
    {
        public WpfFont(string family, double size)
        {
        }
    }

    /// <summary>
    /// The look of a series or cursor line. The pattern is kept as the caller's own enumeration
    /// value (a 32-bit dash mask).
    /// </summary>
    public class ChartLineStyle
    {
        public Color Color { get; set; } = Colors.Black;

        public float Width { get; set; } = 1;

        public Enum Pattern { get; set; }

        public LineAntialias AntiAliasing { get; set; } = LineAntialias.Normal;
    }

    /// <summary>The grid lines of an axis; the pattern is kept as the caller's own enumeration value.</summary>
    public class GridOptions
    {
        public Color Color { get; set; } = Colors.Gray;

        public Enum Pattern { get; set; }

        public double PatternScale { get; set; } = 1;

        public bool Visible { get; set; } = true;
    }

    /// <summary>The tick marks of an axis.</summary>
    public class AxisTickStyle
    {
        public Color Color { get; set; } = Colors.Black;

        public int LineLength { get; set; } = 5;

        public bool Visible { get; set; } = true;
    }

    /// <summary>How the points of a series are shown.</summary>
    public class PointShapeStyle
    {
        public Shape Shape { get; set; } = Shape.Rectangle;

        public Color Color1 { get; set; }

        public Color Color2 { get; set; }

        public Color Color3 { get; set; }

        public GradientFillPoint GradientFill { get; set; } = GradientFillPoint.Solid;

        public float Width { get; set; } = 5;

        public float Height { get; set; } = 5;
    }

    /// <summary>The shadow of a box.</summary>
    public class Shadow
    {
        public bool Visible { get; set; } = true;
    }

    /// <summary>The shadow of a text.</summary>
    public class TextShadow
    {
        public TextShadowStyle Style { get; set; } = TextShadowStyle.DropShadow;
    }
}
