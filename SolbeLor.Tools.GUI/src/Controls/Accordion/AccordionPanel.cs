/*
 * Shows a collection of items as a vertical, scrollable stack of expanders whose open state
 * depends on one shared value, ExpandedItemId. Assigning Items subscribes to that collection, and
 * every change to it rebuilds all expanders. Each new expander binds its IsExpanded through a
 * converter to ExpandedItemId and to its item's Id, so which item is open is decided by that value
 * alone.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SolbeLor.Tools.GUI.Controls.Accordion
{
    /// <summary>
    ///     A stack of expanders of which at most one is open: opening an item closes the one open before.
    /// </summary>
    public class AccordionPanel : UserControl
    {
        /// <summary>
        ///     The <see cref="AccordionItem.Id"/> of the open item.
        /// </summary>
        public static readonly DependencyProperty ExpandedItemIdProperty = DependencyProperty.Register(
            nameof(ExpandedItemId), typeof(Guid), typeof(AccordionPanel), new FrameworkPropertyMetadata(Guid.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly StackPanel panel = new StackPanel();
        private ObservableCollection<AccordionItem> items;

        public AccordionPanel()
        {
            // Field initializers run first, so the panel already exists when the Items setter
            // rebuilds into it.
            this.Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = this.panel };
            this.Items = new ObservableCollection<AccordionItem>();
        }

        public Guid ExpandedItemId
        {
            get => (Guid)this.GetValue(ExpandedItemIdProperty);
            set => this.SetValue(ExpandedItemIdProperty, value);
        }

        /// <summary>
        ///     The items shown; assigning a new collection replaces them all.
        /// </summary>
        public ObservableCollection<AccordionItem> Items
        {
            get => this.items;
            set
            {
                if (this.items != null)
                {
                    // Unhooks the old collection so that its later changes no longer rebuild this
                    // panel.
                    this.items.CollectionChanged -= this.Items_CollectionChanged;
                }

                // A null assignment becomes an empty collection, so Rebuild never iterates null.
                this.items = value ?? new ObservableCollection<AccordionItem>();
                this.items.CollectionChanged += this.Items_CollectionChanged;
                this.Rebuild();
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, even a single add, rebuilds every expander.
            this.Rebuild();
        }

        private void Rebuild()
        {
            this.panel.Children.Clear();
            foreach (var item in this.items)
            {
                var expander = new Expander { Header = item.Header, Content = item.Content };
                var isExpanded = new MultiBinding { Converter = new ExpandedItemConverter(), Mode = BindingMode.TwoWay };
                // Two-way, so opening or closing an expander can write back to ExpandedItemId
                // through the converter.
                isExpanded.Bindings.Add(new Binding(nameof(this.ExpandedItemId)) { Source = this, Mode = BindingMode.TwoWay });
                isExpanded.Bindings.Add(new Binding(nameof(AccordionItem.Id)) { Source = item, Mode = BindingMode.OneWay });
                expander.SetBinding(Expander.IsExpandedProperty, isExpanded);
                this.panel.Children.Add(expander);
            }
        }
    }
}
