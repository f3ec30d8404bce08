using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Controls.Navigation
{
    /// <summary>
    /// The navigation pane item.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NavigationPaneItem : DependencyObject
    {
        /// <summary>
        /// The content property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                "Content",
                typeof(object),
                typeof(NavigationPane),
                new PropertyMetadata(null));

        /// <summary>
        /// The is selected property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                "IsSelected",
                typeof(bool),
                typeof(NavigationPaneItem),
                new PropertyMetadata(false, IsSelectedChanged));

        /// <summary>
        /// The is expanded property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                "IsExpanded",
                typeof(bool),
                typeof(NavigationPaneItem),
                new PropertyMetadata(false));

        /// <summary>
        /// Static, so a single last selection is shared by every item of every pane.
        /// </summary>
        private static NavigationPaneItem previousSelection;

        private string icon;

        public NavigationPaneItem(NavigationPane navigationPane, NavigationPaneItem parent)
        {
            this.NavigationPane = navigationPane;
            this.Parent = parent;
            this.HeaderItem = new NavigationPaneItemHeader();
            this.Items = new ObservableCollection<NavigationPaneItem>();
        }

        /// <summary>
        /// Gets the header item.
        /// </summary>
        public NavigationPaneItemHeader HeaderItem { get; }

        /// <summary>
        /// Gets or sets item header.
        /// </summary>
        public object Header
        {
            get => this.HeaderItem.HeaderContent;
            set => this.HeaderItem.HeaderContent = value;
        }

        /// <summary>
        /// Gets or sets base icon resource.
        /// </summary>
        public string IconResource
        {
            get => this.icon;
            set
            {
                this.icon = value;
                // The header image is reset whenever the base resource changes.
                this.UpdateIcon();
            }
        }
 
        /// <summary>
        /// Gets or sets icon resource.
        /// </summary>
        public string IconSelectedResource { get; set; }

        /// <summary>
        /// Gets or sets whether the item is checkable.
        /// </summary>
        public bool IsCheckable
        {
            get => this.HeaderItem.IsCheckable;
            set => this.HeaderItem.IsCheckable = value;
        }

        /// <summary>
        /// Gets or sets whether the item is checked.
        /// </summary>
        public bool? IsChecked
        {
            get => this.HeaderItem.CheckBox.IsChecked;
            set => this.HeaderItem.CheckBox.IsChecked = value;
        }

        /// <summary>
        /// Gets or sets right side content.
        /// </summary>
        public object SidebarRightContent { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>
        /// Gets or sets the navigation pane.
        /// </summary>
        public NavigationPane NavigationPane { get; set; }

        /// <summary>
        /// Gets or sets parent item.
        /// </summary>
        public NavigationPaneItem Parent { get; set; }

        /// <summary>
        /// Gets child items.
        /// </summary>
        public ObservableCollection<NavigationPaneItem> Items { get; }

        /// <summary>
        /// Gets or sets context menu.
        /// </summary>
        public ContextMenu ContextMenu { get; set; }

        /// <summary>
        /// Gets or sets whether the item is selected.
        /// </summary>
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the item is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// The is checked changed event handler.
        /// </summary>
        public event RoutedEventHandler IsCheckedChanged
        {
            // One handler is attached to both Checked and Unchecked so it sees both transitions,
            // and remove mirrors add.
            add
            {
                this.HeaderItem.CheckBox.Checked += value;
                this.HeaderItem.CheckBox.Unchecked += value;
            }

            remove
            {
                this.HeaderItem.CheckBox.Checked -= value;
                this.HeaderItem.CheckBox.Unchecked -= value;
            }
        }
        
        /// <summary>
        /// Is selected changed.
        /// </summary>
        /// <param name="dependencyObject">
        /// The dependency object.
        /// </param>
        /// <param name="dependencyPropertyChangedEventArgs">
        /// The dependency property changed event args.
        /// </param>
        private static void IsSelectedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (!(dependencyObject is NavigationPaneItem item))
            {
                return;
            }

            // Runs on both selection and deselection, so the icon swaps both ways.
            item.UpdateIcon();
            // An item with no content and no children has nothing to show, so selection returns to
            // the previous item.
            if (item.Content == null && item.Items.Count <= 0)
            {
                if (previousSelection != null)
                {
                    ChangeSelection(previousSelection);
                }
                return;
            }
            
            // Computed before previousSelection is overwritten, because it compares the old
            // selection with this item. It is true when the old selection was a descendant of this
            // collapsed item, which means moving upward.
            var oldSelectionIsParent = IsParentOf(previousSelection, item) && !item.IsExpanded;
            if (previousSelection != item)
            {
                previousSelection = item;
            }

            // Only a newly selected item without content is redirected; deselection and items with
            // their own content stop here.
            if (!(item.Content == null && item.IsSelected))
            {
                return;
            }

            // Moving upward walks the earlier siblings, then the ancestors' earlier siblings, to
            // the nearest item with content, looking only inside expanded items. Example: with
            // this item at index 2 and index 1 lacking content but holding an expanded child with
            // content, that child is selected.
            if (oldSelectionIsParent)
            {
                var items = item.Parent?.Items ?? item.NavigationPane.Items;
                do
                {
                    // IndexOf gives -1 for an item not in the list, which skips the inner loop.
                    var index = items?.IndexOf(item) ?? 0;
                    while (index > 0)
                    {
                        var prevItem = items?[--index];
                        if (prevItem?.Content != null)
                        {
                            ChangeSelection(prevItem);
                            return;
                        }

                        prevItem = GetFirstChildWithContent(prevItem, true);
                        if (prevItem != null)
                        {
                            ChangeSelection(prevItem);
                            return;
                        }
                    }

                    // Climbs one level and searches the parent's sibling list, and stops after the
                    // top level.
                    item = item.Parent;
                    items = item?.Parent?.Items ?? item?.NavigationPane.Items;
                }
                while (item != null);
            }
            else
            {
                // Otherwise the first descendant with content is chosen even inside collapsed
                // items, because ChangeSelection expands every ancestor of the item it selects.
                var firstChildWithContent = GetFirstChildWithContent(item, false);
                if (firstChildWithContent == null)
                {
                    return;
                }
                
                ChangeSelection(firstChildWithContent);
            }
        }

        /// <summary>
        /// Changes selection.
        /// </summary>
        /// <param name="itemToSelect">
        /// The item to select.
        /// </param>
        private static void ChangeSelection(NavigationPaneItem itemToSelect)
        {
            // Deferred to ContextIdle so the new IsSelected value is not set from inside the
            // running change callback and is applied after pending work. Every ancestor is then
            // expanded so the item can be seen.
            itemToSelect.NavigationPane.Dispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    itemToSelect.IsSelected = true;
                    var parent = itemToSelect.Parent;
                    while (parent != null)
                    {
                        parent.IsExpanded = true;
                        parent = parent.Parent;
                    }
                }),
            System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Gets first child item that has content.
        /// </summary>
        /// <param name="item">
        /// The parent item.
        /// </param>
        /// <param name="onlyExpanded">
        /// Only check for expanded child items.
        /// </param>
        /// <returns>
        /// Returns <see cref="NavigationPaneItem"/> object or null.
        /// </returns>
        private static NavigationPaneItem GetFirstChildWithContent(NavigationPaneItem item, bool onlyExpanded)
        {
            // Depth-first in list order; with onlyExpanded, collapsed items are not searched, so
            // hidden items are not chosen.
            if (item.Items.Count <= 0 || onlyExpanded && !item.IsExpanded)
            {
                return null;
            }

            foreach (var navigationPaneItem in item.Items)
            {
                if (navigationPaneItem.Content != null)
                {
                    return navigationPaneItem;
                }

                var child = GetFirstChildWithContent(navigationPaneItem, onlyExpanded);
                if (child != null)
                {
                    return child;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Returns true when "parent" is an ancestor of "child" at any depth, and false for null on
        /// either side.
        /// </summary>
        private static bool IsParentOf(NavigationPaneItem child, NavigationPaneItem parent)
        {
            if (child == null || parent == null)
            {
                return false;
            }

            return child.Parent == parent || (child.Parent != null && IsParentOf(child.Parent, parent));
        }

        private void UpdateIcon()
        {
            // An empty or whitespace resource name clears the image.
            if (string.IsNullOrWhiteSpace(this.icon))
            {
                this.HeaderItem.Icon.Source = null;
                return;
            }
            // Selected items use IconSelectedResource and fall back to the base icon when it is
            // null.
            this.HeaderItem.Icon.SetResourceReference(Image.SourceProperty, this.IsSelected ? this.IconSelectedResource ?? this.icon : this.icon);
        }
    }
}
