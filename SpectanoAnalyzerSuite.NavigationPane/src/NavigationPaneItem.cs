using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.NavigationPane.Controls {
    /// <summary>
    /// One Element in the <see cref="NavigationPane"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NavigationPaneItem : DependencyObject {
        /// <summary>
        /// Event fired when the checkbox is checked or unchecked.
        /// </summary>
        public event RoutedEventHandler IsCheckedChanged {
            add {
                this.HeaderItem.CheckBox.Checked += value;
                this.HeaderItem.CheckBox.Unchecked += value;
            }
            remove {
                this.HeaderItem.CheckBox.Checked -= value;
                this.HeaderItem.CheckBox.Unchecked -= value;
            }
        }

        /// <summary>
        /// The <see cref="PropertyPath"/> of <see cref="Content"/>.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(NavigationPane));

        /// <summary>
        /// The <see cref="PropertyPath"/> of <see cref="IsSelected"/>.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(NavigationPaneItem), new PropertyMetadata(false, IsSelectedChanged));

        /// <summary>
        /// The <see cref="PropertyPath"/> of <see cref="IsExpanded"/>.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(NavigationPaneItem), new PropertyMetadata(false));

        /// <summary>
        /// Static, so a single last-selected item is shared by every NavigationPane instance in the
        /// process.
        /// </summary>
        private static NavigationPaneItem previousSelection;
        private string icon;

        /// <summary>
        /// The Item the left side consists of.
        /// </summary>
        public NavigationPaneItemHeader HeaderItem { get; }

        /// <summary>
        /// the displayed title of the item.
        /// </summary>
        public object Header {
            get => this.HeaderItem.HeaderContent;
            set => this.HeaderItem.HeaderContent = value;
        }

        /// <summary>
        /// Resource reference for the Icon shown on this Element.
        /// </summary>
        public string IconResource {
            get => this.icon;
            set {
                this.icon = value;
                this.UpdateIcon();
            }
        }

        /// <summary>
        /// Resource reference for the Icon shown when the element is selected.
        /// </summary>
        public string IconSelectedResource { get; set; }

        /// <summary>
        /// Whether to show a Checkbox in the header.
        /// </summary>
        public bool IsCheckable {
            get => this.HeaderItem.IsCheckable;
            set => this.HeaderItem.IsCheckable = value;
        }

        /// <summary>
        /// Whether the checkbox is checked.
        /// </summary>
        public bool? IsChecked {
            get => this.HeaderItem.CheckBox.IsChecked;
            set => this.HeaderItem.CheckBox.IsChecked = value;
        }

        /// <summary>
        /// Content that is shown in the sidebar next to the <see cref="NavigationPane"/>
        /// </summary>
        public object SidebarRightContent { get; set; }

        /// <summary>
        /// The Content to be Shown when this Element is selected.
        /// </summary>
        public object Content {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// The <see cref="NavigationPane"/> this item belongs to.
        /// </summary>
        public NavigationPane NavigationPane { get; set; }

        /// <summary>
        /// Parent of this item. May be 'null' if it belongs to the root.
        /// </summary>
        public NavigationPaneItem Parent { get; set; }

        /// <summary>
        /// Collection of subelements.
        /// </summary>
        public ObservableCollection<NavigationPaneItem> Items { get; }

        /// <summary>
        /// Context Menu for this item.
        /// </summary>
        public ContextMenu ContextMenu { get; set; }

        /// <summary>
        /// Whether the element is selected.
        /// </summary>
        public bool IsSelected {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Whether the element has subelements and is expanded
        /// </summary>
        public bool IsExpanded {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Creates a new NavigationPaneItem
        /// </summary>
        /// <param name="navigationPane"></param>
        /// <param name="parent"></param>
        public NavigationPaneItem(NavigationPane navigationPane, NavigationPaneItem parent)
        {
            this.NavigationPane = navigationPane;
            this.Parent = parent;
            this.HeaderItem = new NavigationPaneItemHeader();
            this.Items = new ObservableCollection<NavigationPaneItem>();
        }

        /// <summary>
        /// Fires on every IsSelected change, both to true and to false. Items with no content and
        /// no children bounce the selection back to the last accepted item.
        /// </summary>
        private static void IsSelectedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (!(dependencyObject is NavigationPaneItem item)) {
                return;
            }

            item.UpdateIcon();

            // A leaf without content can never keep the selection. ChangeSelection is deferred, so
            // previousSelection is restored after this change has been processed.
            if (item.Content == null && item.Items.Count <= 0) {
                ChangeSelection(previousSelection);
                return;
            }

            // Computed before previousSelection is overwritten. It is true when the last selected
            // item lies anywhere below this item and this item is not expanded, which suggests the
            // user collapsed the branch that held the selection.
            var isSelectedChilCollapsed = IsParentOf(previousSelection, item) && !item.IsExpanded;
            if (previousSelection != item) {
                previousSelection = item;
            }

            // Only a selected item without content that has children is redirected. Deselection
            // and items with their own content stop here.
            if (item.Content != null || !item.IsSelected) {
                return;
            }
            if (isSelectedChilCollapsed) {
                PerformIsSelectedCollapsed(item);
            }
            else {
                PerformIsSelectedUnCollapsed(item);
            }
        }

        /// <summary>
        /// Moves forward into the subtree, including collapsed children. ChangeSelection then
        /// expands every ancestor of the match.
        /// </summary>
        private static void PerformIsSelectedUnCollapsed(NavigationPaneItem item)
        {
            var firstWithContent = GetFirstChildWithContent(item, false);
            if (firstWithContent == null) {
                return;
            }
            ChangeSelection(firstWithContent);
        }

        /// <summary>
        /// Walks backwards: first earlier siblings, then the earlier siblings of each ancestor. It
        /// picks the first one that has content or an expanded descendant with content. If none is
        /// found up to the root, the selection stays on this item.
        /// </summary>
        private static void PerformIsSelectedCollapsed(NavigationPaneItem item)
        {
            var parentItems = item.Parent?.Items ?? item.NavigationPane.Items;
            do
            {
                // When parentItems is null the index becomes 0, so the inner loop is skipped and
                // the search climbs one level.
                var index = parentItems?.IndexOf(item) ?? 0;
                while (index > 0) {
                    var nextItem = parentItems?[--index];
                    if (nextItem?.Content != null) {
                        ChangeSelection(nextItem);
                        return;
                    }
                    // onlyExpanded is true so that a preceding sibling's collapsed subtree is not
                    // opened just to hold the selection.
                    var firstWithContent = GetFirstChildWithContent(nextItem, true);
                    if (firstWithContent == null) {
                        continue;
                    }
                    ChangeSelection(firstWithContent);
                    return;
                }
                // Climbing sets item to the parent. The next IndexOf therefore finds the parent
                // among its own siblings, for example index 2 in the root list, which checks the
                // root items at indices 1 and 0.
                item = item.Parent;
                parentItems = item?.Parent?.Items ?? item?.NavigationPane.Items;
            } while (item != null);
        }

        /// <summary>
        /// Deferred to ContextIdle so the new selection is applied after the current property
        /// change and any layout work. Setting it synchronously would re-enter IsSelectedChanged
        /// during the running callback. A null item, or an item with no NavigationPane, is ignored.
        /// </summary>
        private static void ChangeSelection(NavigationPaneItem itemToSelect)
        {
            itemToSelect?.NavigationPane?.Dispatcher?.BeginInvoke(new Action(() => {
                itemToSelect.IsSelected = true;
                // Expands the whole ancestor chain so the newly selected item is visible in the
                // tree.
                for (var item = itemToSelect.Parent; item != null; item = item.Parent) {
                    item.IsExpanded = true;
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// Depth-first and pre-order: a child is preferred over its own descendants, and earlier
        /// children over later ones. With onlyExpanded, a collapsed item at any depth stops the
        /// descent.
        /// </summary>
        private static NavigationPaneItem GetFirstChildWithContent(NavigationPaneItem item, bool onlyExpanded)
        {
            if (item.Items.Count <= 0 || (onlyExpanded && !item.IsExpanded)) {
                return null;
            }

            foreach (var child in item.Items) {
                if (child.Content != null) {
                    return child;
                }

                var firstChild = GetFirstChildWithContent(child, onlyExpanded);
                if (firstChild != null) {
                    return firstChild;
                }
            }
            return null;
        }

        /// <summary>
        /// True when parent is any ancestor of child, not only the direct one. Either argument
        /// being null gives false.
        /// </summary>
        private static bool IsParentOf(NavigationPaneItem child, NavigationPaneItem parent)
        {
            if (child == null || parent == null) {
                return false;
            }

            if (child.Parent == parent) {
                return true;
            }

            return child.Parent != null && IsParentOf(child.Parent, parent);
        }

        /// <summary>
        /// Called from the IconResource setter and on every selection change. The selected icon
        /// falls back to the normal icon when IconSelectedResource is null. When the normal icon is
        /// blank, no icon is shown even if a selected icon is set.
        /// </summary>
        private void UpdateIcon()
        {
            if (string.IsNullOrWhiteSpace(this.icon)) {
                this.HeaderItem.Icon.Source = null;
                return;
            }

            // Uses a resource reference, not a lookup, so the image follows later changes to the
            // resource.
            this.HeaderItem.Icon.SetResourceReference(Image.SourceProperty,
                this.IsSelected ? this.IconSelectedResource ?? this.icon : this.icon);
        }
    }
}
