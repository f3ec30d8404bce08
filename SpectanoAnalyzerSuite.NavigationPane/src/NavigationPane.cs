/*
 * Builds the pane in code: a bold header docked at the top, a wrap panel of extra elements docked
 * at the bottom, and a TreeView filling the rest. Items are mirrored into TreeViewItems by
 * Synchronize, level by level, and CreateTreeViewItem subscribes each item's child list so later
 * changes keep the tree in step. The handler for each level is stored on its tree item in an
 * attached property, so ReleaseTreeViewItem can unsubscribe it when that tree item is dropped.
 * Tree selection changes become SelectedItem plus a bubbling SelectedItemChanged carrying the old
 * and new navigation items.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SpectanoAnalyzerSuite.NavigationPane.Controls {
    /// <summary>
    /// A tree of <see cref="NavigationPaneItem"/>s under a main header. Selecting an item raises
    /// <see cref="SelectedItemChanged"/>; the owner shows the item's content.
    /// </summary>
    public class NavigationPane : UserControl {
        /// <summary>
        /// Event raised when another item becomes selected.
        /// </summary>
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedItemChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<NavigationPaneItem>), typeof(NavigationPane));

        private readonly TextBlock mainHeader;
        private readonly TreeView treeView;

        /// <summary>
        /// Handlers go through the routed event system, so elements above the pane can also listen
        /// for SelectedItemChangedEvent as it bubbles.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<NavigationPaneItem> SelectedItemChanged {
            add => this.AddHandler(SelectedItemChangedEvent, value);
            remove => this.RemoveHandler(SelectedItemChangedEvent, value);
        }

        /// <summary>
        /// The top level items.
        /// </summary>
        public ObservableCollection<NavigationPaneItem> Items { get; }

        /// <summary>
        /// Elements shown below the tree, which are not navigation items.
        /// </summary>
        public ObservableCollection<UIElement> AdditionalItems { get; }

        /// <summary>
        /// The currently selected item, or null.
        /// </summary>
        public NavigationPaneItem SelectedItem { get; private set; }

        /// <summary>
        /// The title shown above the tree.
        /// </summary>
        public string MainHeader {
            get => this.mainHeader.Text;
            set {
                this.mainHeader.Text = value;
                // A null or empty title collapses the TextBlock, so it takes no space above the
                // tree.
                this.mainHeader.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public NavigationPane() {
            // Starts collapsed to match its empty text until MainHeader is set.
            this.mainHeader = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4), Visibility = Visibility.Collapsed };
            this.treeView = new TreeView { BorderThickness = new Thickness(0) };
            this.treeView.SelectedItemChanged += this.TreeView_SelectedItemChanged;
            var additionalPanel = new WrapPanel();

            this.Items = new ObservableCollection<NavigationPaneItem>();
            // Only the top level is wired here; each deeper level gets its handler in
            // CreateTreeViewItem.
            this.Items.CollectionChanged += (s, e) => Synchronize(this.treeView.Items, this.Items, e);
            this.AdditionalItems = new ObservableCollection<UIElement>();
            // Any change re-adds every element, so the panel's order always equals the
            // collection's order.
            this.AdditionalItems.CollectionChanged += (s, e) => {
                additionalPanel.Children.Clear();
                foreach (var element in this.AdditionalItems) {
                    additionalPanel.Children.Add(element);
                }
            };

            // The tree is added last so the DockPanel's default LastChildFill gives it the space
            // left between header and bottom panel.
            var dockPanel = new DockPanel();
            DockPanel.SetDock(this.mainHeader, Dock.Top);
            DockPanel.SetDock(additionalPanel, Dock.Bottom);
            dockPanel.Children.Add(this.mainHeader);
            dockPanel.Children.Add(additionalPanel);
            dockPanel.Children.Add(this.treeView);
            this.Content = dockPanel;
        }

        /// <summary>
        /// Mirrors a list of navigation items into the tree view items of a tree level.
        /// </summary>
        private static void Synchronize(ItemCollection treeItems, ObservableCollection<NavigationPaneItem> items, NotifyCollectionChangedEventArgs e) {
            // An add with a known index inserts at the same positions, e.g. two items added at
            // index 3 go to 3 and 4; an index of -1 falls through to the full rebuild.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0) {
                var index = e.NewStartingIndex;
                foreach (NavigationPaneItem item in e.NewItems) {
                    treeItems.Insert(index++, CreateTreeViewItem(item));
                }
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0) {
                // Each removal shifts the next tree item down to the same index, so removing N
                // items from index k removes treeItems[k] N times, releasing each first so its
                // handlers are detached.
                for (var i = 0; i < e.OldItems.Count; i++) {
                    ReleaseTreeViewItem((TreeViewItem)treeItems[e.OldStartingIndex]);
                    treeItems.RemoveAt(e.OldStartingIndex);
                }
                return;
            }

            // Reset, move and replace: build the level again.
            foreach (TreeViewItem treeItem in treeItems) {
                ReleaseTreeViewItem(treeItem);
            }
            treeItems.Clear();
            foreach (var item in items) {
                treeItems.Add(CreateTreeViewItem(item));
            }
        }

        /// <summary>
        /// A tree item's Header is its navigation item (a context menu finds it there); this shows the
        /// item's header control. A presenter takes the control over from one that showed it before.
        /// </summary>
        private static readonly DataTemplate HeaderTemplate = new DataTemplate { VisualTree = CreateHeaderPresenter() };

        private static FrameworkElementFactory CreateHeaderPresenter() {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            // The binding has no source, so it reads HeaderItem from the DataContext, which the
            // tree item's Header supplies.
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(NavigationPaneItem.HeaderItem)));
            return presenter;
        }

        private static TreeViewItem CreateTreeViewItem(NavigationPaneItem item) {
            // Header holds the navigation item itself, not its control; the template does the
            // display.
            var treeItem = new TreeViewItem { Header = item, HeaderTemplate = HeaderTemplate, ContextMenu = item.ContextMenu };
            // TwoWay, so a click in the tree updates the item and setting IsSelected or IsExpanded
            // on the item updates the tree.
            BindingOperations.SetBinding(treeItem, TreeViewItem.IsSelectedProperty, new Binding(nameof(NavigationPaneItem.IsSelected)) { Source = item, Mode = BindingMode.TwoWay });
            BindingOperations.SetBinding(treeItem, TreeViewItem.IsExpandedProperty, new Binding(nameof(NavigationPaneItem.IsExpanded)) { Source = item, Mode = BindingMode.TwoWay });
            // The whole subtree is built at once, recursively.
            foreach (var child in item.Items) {
                treeItem.Items.Add(CreateTreeViewItem(child));
            }
            NotifyCollectionChangedEventHandler handler = (s, e) => Synchronize(treeItem.Items, item.Items, e);
            item.Items.CollectionChanged += handler;
            // Kept on the tree item so ReleaseTreeViewItem can find and remove exactly this
            // handler later.
            treeItem.SetValue(ChildrenHandlerProperty, handler);
            return treeItem;
        }

        private static void ReleaseTreeViewItem(TreeViewItem treeItem) {
            // Unsubscribes only while the Header is still a navigation item and a handler is
            // stored.
            if (treeItem.Header is NavigationPaneItem item && treeItem.GetValue(ChildrenHandlerProperty) is NotifyCollectionChangedEventHandler handler) {
                item.Items.CollectionChanged -= handler;
            }
            foreach (TreeViewItem child in treeItem.Items) {
                ReleaseTreeViewItem(child);
            }
            // Clearing Header empties the template's content, so this tree item no longer holds
            // the item's header control.
            treeItem.Header = null;
        }

        private static readonly DependencyProperty ChildrenHandlerProperty = DependencyProperty.RegisterAttached(
            "ChildrenHandler", typeof(NotifyCollectionChangedEventHandler), typeof(NavigationPane));

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            // Marks the TreeView's own event handled, so handlers above see this pane's event
            // rather than the raw TreeView one.
            e.Handled = true;
            var oldItem = this.SelectedItem;
            // A tree item's Header is its navigation item; a null or other new value gives a null
            // selection.
            this.SelectedItem = (e.NewValue as TreeViewItem)?.Header as NavigationPaneItem;
            // No event when the old and new navigation item are the same, e.g. both null.
            if (oldItem == this.SelectedItem) {
                return;
            }
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<NavigationPaneItem>(oldItem, this.SelectedItem, SelectedItemChangedEvent));
        }
    }
}
