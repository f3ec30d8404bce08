/*
 * A ListBox subclass that adds an IsEnabledWithScroll flag, false by default. The static
 * constructor makes WPF look up a default style keyed to this type instead of ListBox's.
 */
using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    public class ScrollableDisabledListBox : ListBox
    {
        public static readonly DependencyProperty IsEnabledWithScrollProperty = DependencyProperty.Register(nameof(IsEnabledWithScroll), typeof(bool), typeof(ScrollableDisabledListBox), new PropertyMetadata(false));
        public bool IsEnabledWithScroll
        {
            get => (bool)GetValue(IsEnabledWithScrollProperty);
            set => SetValue(IsEnabledWithScrollProperty, value);
        }

        static ScrollableDisabledListBox()
        {
            // Without this override the control would keep using the ListBox default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScrollableDisabledListBox), new FrameworkPropertyMetadata(typeof(ScrollableDisabledListBox)));
        }
    }
}
