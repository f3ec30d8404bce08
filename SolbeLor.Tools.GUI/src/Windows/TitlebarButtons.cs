/*
 * Builds a horizontal row of three borderless buttons and lets the host wire them up through
 * SettingsCommand, InfoCommand and HelpCommand. Those properties keep no state of their own: each
 * reads and writes the Command of its button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolbeLor.Tools.GUI.Windows
{
    /// <summary>
    ///     The settings, info and help buttons in the title area of the main window.
    /// </summary>
    public class TitlebarButtons : UserControl
    {
        private readonly Button settings = CreateButton("\u2699");
        private readonly Button info = CreateButton("i");
        private readonly Button help = CreateButton("?");

        public TitlebarButtons()
        {
            // Children are added left to right, so the order below is the order on screen.
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(this.settings);
            panel.Children.Add(this.info);
            panel.Children.Add(this.help);
            this.Content = panel;
        }

        public ICommand SettingsCommand
        {
            get => this.settings.Command;
            set => this.settings.Command = value;
        }

        public ICommand InfoCommand
        {
            get => this.info.Command;
            set => this.info.Command = value;
        }

        public ICommand HelpCommand
        {
            get => this.help.Command;
            set => this.help.Command = value;
        }

        private static Button CreateButton(string symbol)
        {
            // Each 28-wide button plus its 2 left and 2 right margin takes 32, so the row is 96
            // wide.
            return new Button { Content = symbol, Width = 28, Height = 28, Margin = new Thickness(2, 0, 2, 0), Background = null, BorderThickness = new Thickness(0) };
        }
    }
}
