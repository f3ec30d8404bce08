// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>A tool tip with a title line and a text.</summary>
    public class ScreenTip : ToolTip
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ScreenTip), new PropertyMetadata(null, OnTextChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(ScreenTip), new PropertyMetadata(null, OnTextChanged));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tip = (ScreenTip)d;
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = tip.Title, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = tip.Text, TextWrapping = TextWrapping.Wrap });
            tip.Content = panel;
        }
    }
}
