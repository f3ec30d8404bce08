// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// The ribbon: a tab control over its Tabs, with an application menu (the backstage) and the
    /// items of the quick access toolbar.
    /// </summary>
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register(nameof(Menu), typeof(UIElement), typeof(Ribbon));

        public static readonly DependencyProperty IsQuickAccessToolBarVisibleProperty =
            DependencyProperty.Register(nameof(IsQuickAccessToolBarVisible), typeof(bool), typeof(Ribbon), new PropertyMetadata(true));

        public static readonly DependencyProperty CanCustomizeQuickAccessToolBarProperty =
            DependencyProperty.Register(nameof(CanCustomizeQuickAccessToolBar), typeof(bool), typeof(Ribbon), new PropertyMetadata(true));

        public static readonly DependencyProperty CanCustomizeQuickAccessToolBarItemsProperty =
            DependencyProperty.Register(nameof(CanCustomizeQuickAccessToolBarItems), typeof(bool), typeof(Ribbon), new PropertyMetadata(true));

        public static readonly DependencyProperty CanCustomizeRibbonProperty =
            DependencyProperty.Register(nameof(CanCustomizeRibbon), typeof(bool), typeof(Ribbon), new PropertyMetadata(true));

        public Ribbon()
        {
            ItemsSource = Tabs;
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();

        /// <summary>The entries of the quick access toolbar; a checked entry shows its target there.</summary>
        public ObservableCollection<QuickAccessMenuItem> QuickAccessItems { get; } = new ObservableCollection<QuickAccessMenuItem>();

        /// <summary>The application menu, usually a <see cref="Backstage"/>.</summary>
        public UIElement Menu
        {
            get => (UIElement)GetValue(MenuProperty);
            set => SetValue(MenuProperty, value);
        }

        public bool IsQuickAccessToolBarVisible
        {
            get => (bool)GetValue(IsQuickAccessToolBarVisibleProperty);
            set => SetValue(IsQuickAccessToolBarVisibleProperty, value);
        }

        public bool CanCustomizeQuickAccessToolBar
        {
            get => (bool)GetValue(CanCustomizeQuickAccessToolBarProperty);
            set => SetValue(CanCustomizeQuickAccessToolBarProperty, value);
        }

        public bool CanCustomizeQuickAccessToolBarItems
        {
            get => (bool)GetValue(CanCustomizeQuickAccessToolBarItemsProperty);
            set => SetValue(CanCustomizeQuickAccessToolBarItemsProperty, value);
        }

        public bool CanCustomizeRibbon
        {
            get => (bool)GetValue(CanCustomizeRibbonProperty);
            set => SetValue(CanCustomizeRibbonProperty, value);
        }

        /// <summary>Removes every entry from the quick access toolbar.</summary>
        public void ClearQuickAccessToolBar()
        {
            QuickAccessItems.Clear();
        }
    }
}
