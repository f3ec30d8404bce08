/*
 * Builds a fixed-size dialog around the pre-measurement control, owned by and centered on the main
 * window. Its bottom bar lets the user continue or stop the measurements.
 */
using System.Windows;
using System.Windows.Controls;
using SolbeLor.Tools.GUI.Windows;
using SpectanoAnalyzerSuite.GuiComponents.Controls;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.GuiComponents.Windows
{
	public static class PreMeasurementWindow
	{
		#region Methods

		public static DialogWindow GetWindow(MainWindow mainWindow, PreMeasurementControl content)
		{
			var window = new DialogWindow
			{
				MinWidth = 420,
				MinHeight = 420,
				SizeToContent = SizeToContent.WidthAndHeight,
				ShowInTaskbar = false,
				ResizeMode = ResizeMode.NoResize,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Owner = mainWindow,
				Content = content
			};
			window.SetResourceReference(Window.IconProperty, "Icons.Default.Info");
			window.BottomBar = GetDialogWindowButtons(window);

			return window;
		}

		/// <summary>
		/// Continue sets DialogResult to true, which closes a window shown with ShowDialog and
		/// returns true; Stop only closes the window, so ShowDialog returns false.
		/// </summary>
		private static StackPanel GetDialogWindowButtons(Window window)
		{
			StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			var stop = new Button { Content = ControlLabels.StopMeasurements, MinWidth = 100 };
			var cont = new Button { Content = ControlLabels.ContinueWithMeasurements, MinWidth = 100, Margin = new Thickness(0, 0, 10, 0) };

			cont.Click += (s, e) => { window.DialogResult = true; };
			stop.Click += (s, e) => { window.Close(); };

			// Continue comes first, and its right margin separates it from Stop.
			buttonPanel.Children.Add(cont);
			buttonPanel.Children.Add(stop);

			return buttonPanel;
		}

		#endregion
	}
}
