/*
 * Shows a list of template tiles and raises CreateTestClicked when a tile is clicked or confirmed
 * with Return or Space. SelectedTemplate follows the Id of the current selection. On load, the
 * first item is selected and focused, so keyboard confirmation works without a prior click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.GuiComponents.Helper;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
	/// <summary>
	/// Interaction logic for NewTest.xaml
	/// </summary>
	public partial class NewTest : UserControl
	{
        public static readonly DependencyProperty RootTemplatesProperty = DependencyProperty.Register("RootTemplates", typeof(ListBoxTile), typeof(NewTest), new PropertyMetadata(null));

		public DelegateCommand CreateTestCommand { get; protected set; }

		public Guid SelectedTemplate { get; private set; }

        public ListBoxTile RootTemplates
        {
            get { return (ListBoxTile)GetValue(RootTemplatesProperty); }
            set { SetValue(RootTemplatesProperty, value); }
        }

		public event RoutedEventHandler CreateTestClicked;

		public NewTest()
		{
			// The command ignores its parameter: whatever item is passed to Execute, it only
			// raises CreateTestClicked with this control as sender and null event args.
			CreateTestCommand = new DelegateCommand(() => CreateTestClicked?.Invoke(this, null));

			InitializeComponent();
			Loaded += (s, e) =>
			{
				listBoxItems.SelectedIndex = 0;
				listBoxItems.Focus();
			};
		}

		private void ListBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selection that is not a ListBoxTile, including a cleared selection, leaves
			// SelectedTemplate at its previous value.
			if (listBoxItems.SelectedItem is ListBoxTile selectedTemplateItem)
			{
				SelectedTemplate = selectedTemplateItem.Id;
			}
		}

		private void ListBoxItems_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Mouse presses that do not land inside a list item container, such as on empty list
			// space, are ignored.
			if (!(TilesListBox.ContainerFromElement(listBoxItems, e.OriginalSource as DependencyObject) is ListBoxItem item))
			{
				return;
			}

			if (CreateTestCommand.CanExecute(item))
			{
				CreateTestCommand.Execute(item);
			}
		}

		private void ListBoxItems_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return && e.Key != Key.Space)
			{
				return;
			}

			if (CreateTestCommand.CanExecute(listBoxItems.SelectedItem))
			{
				CreateTestCommand.Execute(listBoxItems.SelectedItem);
			}
		}
	}
}
