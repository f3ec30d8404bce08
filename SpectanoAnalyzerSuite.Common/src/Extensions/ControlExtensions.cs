using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SolbeLor.Spectano.Common;
using SpectanoAnalyzerSuite.NavigationPane.Controls;

namespace SpectanoAnalyzerSuite.Common.Extensions
{
	/// <summary>
	///     Contains extension methods for WPF elements
	/// </summary>
	public static class ControlExtensions
	{
		/// <summary>
		/// Compares only the element directly under the mouse, so a child inside an additional item
		/// does not count.
		/// </summary>
		public static bool IsMouseOverAdditionalItems(this SpectanoAnalyzerSuite.NavigationPane.Controls.NavigationPane navigationPane)
		{
			var directlyOverElement = Mouse.DirectlyOver;
			return directlyOverElement != null && navigationPane.AdditionalItems.Any(item => directlyOverElement.Equals(item));
		}

		/// <summary>
		///     Tries to get an ancestor of type T of the given WPF ui object element.
		/// </summary>
		/// <returns>The result ancestor null if not found</returns>
		public static T FindAncestorOrSelf<T>(this DependencyObject obj) where T : DependencyObject
		{
			// Walks up from the element itself, so obj is returned when it is already a T.
			while (obj != null)
			{
				if (obj is T item)
				{
					return item;
				}

				obj = GetParent(obj);
			}

			return null;
		}

		/// <summary>
		/// Content elements are not in the visual tree, so their parent comes from the content or
		/// logical parent; others use VisualTreeHelper.
		/// </summary>
		public static DependencyObject GetParent(DependencyObject obj)
		{
			if (obj == null)
			{
				return null;
			}

			// Handle content element
			if (obj is ContentElement contentElement)
			{
				var parent = ContentOperations.GetParent(contentElement);
				if (parent == null)
				{
					// Falls back to the logical parent when no content parent exists.
					parent = (obj as FrameworkContentElement)?.Parent;
				}
				return parent;
			}

			return VisualTreeHelper.GetParent(obj);
		}

		/// <summary>
		///     Converts the given string to a textblock.
		///     This is only a shortcut for 'new Textblock() { Text = text };'
		/// </summary>
		public static TextBlock ToTextBlock(this string text)
		{
			return new TextBlock { Text = text };
		}

		public static void TrySelectNavigationItem(this ContextMenu contextMenu)
		{
			// Selects the item the menu was opened on, so commands act on that item rather than
			// the previous selection.
			if (contextMenu.PlacementTarget is TreeViewItem target)
			{
				if (!(target.Header is NavigationPaneItem navigationPaneItem))
				{
					return;
				}

				navigationPaneItem.IsSelected = true;
			}
		}
	}
}
