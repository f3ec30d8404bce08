/*
 * A tab control that copies display flags from a selected StartScreenTabItem and runs that item's
 * command. On each selection change, it mirrors the item's ShowHeader and ShowBadge into two
 * bindable properties. If the item's command can execute with a null parameter, the command runs.
 * Selecting an item of any other type leaves both flags at their previous values.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Controls.Backstage
{
    [ExcludeFromCodeCoverage]
    public class StartScreenTabControl : TabControl
    {
        public bool IsSelectedItemHeaderVisible
        {
            get => (bool)GetValue(IsSelectedItemHeaderVisibleProperty);
            set => SetValue(IsSelectedItemHeaderVisibleProperty, value);
        }

        /// <summary>
        /// Defaults to false until a StartScreenTabItem is selected.
        /// </summary>
        public static readonly DependencyProperty IsSelectedItemHeaderVisibleProperty = DependencyProperty.Register(nameof(IsSelectedItemHeaderVisible), typeof(bool), typeof(StartScreenTabControl), new PropertyMetadata(false));

        public bool IsSelectedItemBadgeVisible
        {
            get => (bool)GetValue(IsSelectedItemBadgeVisibleProperty);
            set => SetValue(IsSelectedItemBadgeVisibleProperty, value);
        }

        public static readonly DependencyProperty IsSelectedItemBadgeVisibleProperty = DependencyProperty.Register(nameof(IsSelectedItemBadgeVisible), typeof(bool), typeof(StartScreenTabControl), new PropertyMetadata(false));

        public StartScreenTabControl() { SelectionChanged += StartScreenTabControl_SelectionChanged; }

        private void StartScreenTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, so the pattern fails and nothing
            // changes.
            if (SelectedItem is StartScreenTabItem startScreenItem)
            {
                IsSelectedItemHeaderVisible = startScreenItem.ShowHeader;
                IsSelectedItemBadgeVisible = startScreenItem.ShowBadge;
                // The comparison with true treats a missing command like one that cannot run.
                if (startScreenItem.Command?.CanExecute(null) == true)
                {
                    startScreenItem.Command.Execute(null);
                }
            }
        }
    }
}
