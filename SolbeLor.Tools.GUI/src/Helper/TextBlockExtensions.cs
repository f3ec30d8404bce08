using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolbeLor.Tools.GUI.Helper
{
    /// <summary>
    ///     Extension methods for <see cref="TextBlock"/>.
    /// </summary>
    public static class TextBlockExtensions
    {
        /// <summary>
        ///     Underlines the text with a dashed line in the given brush, the mark of a label with a tool tip.
        /// </summary>
        public static void SetUnderlineColor(this TextBlock textBlock, Brush brush)
        {
            var underline = new TextDecoration
            {
                Location = TextDecorationLocation.Underline,
                Pen = new Pen(brush, 1) { DashStyle = DashStyles.Dash },
                PenThicknessUnit = TextDecorationUnit.FontRecommended,
            };
            textBlock.TextDecorations = new TextDecorationCollection { underline };
        }
    }
}
