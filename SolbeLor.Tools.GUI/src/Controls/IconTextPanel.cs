using System.Windows;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     An icon (a resource key) beside a text and an optional smaller text below it.
    /// </summary>
    public class IconTextPanel : Border
    {
        /// <param name="text">The main text.</param>
        /// <param name="iconResourceKey">The resource key of the icon; none when null.</param>
        /// <param name="subText">The smaller text below; none when null.</param>
        public IconTextPanel(string text, string iconResourceKey, string subText = null)
        {
            var panel = new DockPanel();
            if (!string.IsNullOrEmpty(iconResourceKey))
            {
                var icon = new Image { Width = 32, Height = 32, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
                icon.SetResourceReference(Image.SourceProperty, iconResourceKey);
                DockPanel.SetDock(icon, Dock.Left);
                panel.Children.Add(icon);
            }

            var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(new TextBlock { Text = text, TextTrimming = TextTrimming.CharacterEllipsis });
            if (!string.IsNullOrEmpty(subText))
            {
                texts.Children.Add(new TextBlock { Text = subText, FontSize = 11, Opacity = 0.7, TextTrimming = TextTrimming.CharacterEllipsis });
            }

            panel.Children.Add(texts);
            this.Child = panel;
        }
    }
}
