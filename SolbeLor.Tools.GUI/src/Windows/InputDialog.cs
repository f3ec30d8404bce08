/*
 * Adds a wrapped prompt above a text box preset with the given text to the dialog frame, and a
 * Cancel button to the inherited bottom bar. On loading, the dialog focuses the box and selects
 * its text so that typing replaces it. After ShowModalDialog returns true (OK), Text holds what
 * was entered.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Windows
{
    /// <summary>
    ///     Asks for a line of text: a prompt, a text box with a preset text, OK and Cancel.
    /// </summary>
    public class InputDialog : DialogWindow
    {
        private readonly TextBox textBox;

        public InputDialog(string prompt, string text, string title)
        {
            this.Title = title ?? string.Empty;
            this.MinWidth = 350;
            this.ResizeMode = ResizeMode.NoResize;

            // A null text, prompt or title becomes an empty string.
            this.textBox = new TextBox { Text = text ?? string.Empty, Margin = new Thickness(0, 6, 0, 0) };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = prompt ?? string.Empty, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(this.textBox);
            this.Content = panel;

            var cancelButton = new Button { Content = "Cancel", MinWidth = 100, IsCancel = true, Margin = new Thickness(10, 0, 0, 0) };
            // Inserting Cancel at index 0 with Dock.Right docks it first, so it sits rightmost
            // with OK to its left. The cast needs BottomBar to still be the constructor's
            // DockPanel.
            DockPanel.SetDock(cancelButton, Dock.Right);
            ((DockPanel)this.BottomBar).Children.Insert(0, cancelButton);

            this.Loaded += (s, e) =>
            {
                this.textBox.Focus();
                this.textBox.SelectAll();
            };
        }

        /// <summary>
        ///     The text entered.
        /// </summary>
        public string Text => this.textBox.Text;
    }
}
