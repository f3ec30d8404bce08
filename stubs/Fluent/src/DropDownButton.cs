// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>A ribbon button holding a list of menu items under its Header.</summary>
    public class DropDownButton : HeaderedItemsControl
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(DropDownButton));

        public static readonly DependencyProperty LargeIconProperty =
            DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(DropDownButton));

        /// <summary>Shows the Header with the menu items beneath it.</summary>
        public DropDownButton()
        {
            Template = Button.Headered(typeof(DropDownButton), new FrameworkElementFactory(typeof(ItemsPresenter)));
        }

        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public object LargeIcon
        {
            get => GetValue(LargeIconProperty);
            set => SetValue(LargeIconProperty, value);
        }
    }
}
