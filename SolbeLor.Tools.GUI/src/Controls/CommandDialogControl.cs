/*
 * Builds the body of a command dialog in code: an icon docked left beside a stack holding the main
 * instruction, the message and one button per command link. The three setters hide their element
 * when given null or empty. Clicking a link raises ButtonSelected with its CommandButton; the
 * control itself runs no command and leaves that to whoever handles the event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     The body of a command dialog: an icon, the main instruction, a message and a list of command links.
    /// </summary>
    public class CommandDialogControl : UserControl
    {
        private readonly Image icon = new Image { Width = 32, Height = 32, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 0, 12, 0) };
        private readonly TextBlock description = new TextBlock { FontSize = 15, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBlock message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };

        /// <param name="buttons">The command links shown below the message; may be null.</param>
        public CommandDialogControl(List<CommandButton> buttons)
        {
            var text = new StackPanel();
            text.Children.Add(this.description);
            text.Children.Add(this.message);
            // Null buttons give no links; the links keep list order and appear below the message.
            foreach (var commandButton in buttons ?? new List<CommandButton>())
            {
                text.Children.Add(this.CreateLink(commandButton));
            }

            var panel = new DockPanel { Margin = new Thickness(12) };
            // Docked left and added first, so the text stack, added last, fills the rest of the
            // panel.
            DockPanel.SetDock(this.icon, Dock.Left);
            panel.Children.Add(this.icon);
            panel.Children.Add(text);
            this.Content = panel;

            // Runs the setters once so that the empty texts and the missing icon start collapsed
            // instead of taking space.
            this.Description = null;
            this.Message = null;
            this.Icon = null;
        }

        /// <summary>
        ///     Raised when the user chose one of the command links.
        /// </summary>
        public event EventHandler<EventArgs<CommandButton>> ButtonSelected;

        /// <summary>
        ///     The main instruction.
        /// </summary>
        public string Description
        {
            get => this.description.Text;
            set => SetText(this.description, value);
        }

        public string Message
        {
            get => this.message.Text;
            set => SetText(this.message, value);
        }

        public ImageSource Icon
        {
            get => this.icon.Source;
            set
            {
                this.icon.Source = value;
                // A null icon collapses the image, so the text moves left into its place.
                this.icon.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private static void SetText(TextBlock textBlock, string value)
        {
            // Null is stored as empty text; null and empty both collapse the block, so an unset
            // part leaves no gap.
            textBlock.Text = value ?? string.Empty;
            textBlock.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        }

        private Button CreateLink(CommandButton commandButton)
        {
            var content = new StackPanel();
            content.Children.Add(new TextBlock { Text = commandButton.Header, FontSize = 14, TextWrapping = TextWrapping.Wrap });
            // The second, dimmed line appears only for a non-empty description.
            if (!string.IsNullOrEmpty(commandButton.Description))
            {
                content.Children.Add(new TextBlock { Text = commandButton.Description, TextWrapping = TextWrapping.Wrap, Opacity = 0.8 });
            }

            var button = new Button
            {
                Content = content,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(8),
                Margin = new Thickness(0, 2, 0, 2),
            };
            // The lambda captures this link's CommandButton, so each click reports the button it
            // was made for.
            button.Click += (s, e) => this.ButtonSelected?.Invoke(this, new EventArgs<CommandButton>(commandButton));
            return button;
        }
    }
}
