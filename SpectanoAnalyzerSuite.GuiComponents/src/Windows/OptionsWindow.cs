/*
 * Builds the options dialog around the given options control, owned by and centered on the main
 * window, with OK and Cancel buttons in its bottom bar.
 */
using System.Windows;
using System.Windows.Controls;
using SolbeLor.Tools.GUI.Windows;
using SpectanoAnalyzerSuite.GuiComponents.Controls;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.GuiComponents.Windows
{
	public static class OptionsWindow
	{
		#region Methods

		public static DialogWindow GetOptionsWindow(MainWindow mainWindow, GlobalOptions options)
		{
			DialogWindow window = new DialogWindow
			{
				Title = ControlLabels.Options,
				MinWidth = 420,
				MinHeight = 400,
				ShowInTaskbar = false,
				SizeToContent = SizeToContent.Manual,
				ResizeMode = ResizeMode.CanResizeWithGrip,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Owner = mainWindow,
				Content = options
			};
			window.SetResourceReference(Window.IconProperty, "Icons.Default.Settings");

			// Set after the initializer, so the window opens sized to its content even though the
			// initializer set Manual.
			window.SizeToContent = SizeToContent.WidthAndHeight;

			// Create button panel.
			window.BottomBar = GetDialogWindowButtons(window);

			return window;
		}

		/// <summary>
		/// OK sets DialogResult to true, which closes a window shown with ShowDialog and makes that
		/// call return true; Cancel just closes it, so ShowDialog returns false.
		/// </summary>
		private static StackPanel GetDialogWindowButtons(Window window)
		{
			StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			var cancel = new Button { Content = ControlLabels.Cancel, MinWidth = 100 };
			// The right margin spaces OK from Cancel, which follows it in the row.
			var apply = new Button { Content = ControlLabels.Ok, MinWidth = 100, Margin = new Thickness(0, 0, 10, 0) };

			apply.Click += (s, e) => { window.DialogResult = true; };
			cancel.Click += (s, e) => { window.Close(); };

			buttonPanel.Children.Add(apply);
			buttonPanel.Children.Add(cancel);

			return buttonPanel;
		}

		#endregion
	}
}
