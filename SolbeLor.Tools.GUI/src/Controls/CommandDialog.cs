using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolbeLor.Tools.GUI.Windows;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     Task dialogs: a question answered by command links, and a message box whose buttons can be relabelled.
    /// </summary>
    public static class CommandDialog
    {
        /// <summary>
        ///     Shows the command links modal to <paramref name="owner"/> and runs the command of the chosen one.
        ///     Closing the dialog without a choice runs nothing.
        /// </summary>
        /// <param name="footer">A note shown below the links; none when null.</param>
        public static void ShowCommandDialog(Window owner, List<CommandButton> buttons, string caption, string mainInstruction, string content, MessageBoxImage image, string footer = null)
        {
            var control = new CommandDialogControl(buttons)
            {
                Description = mainInstruction,
                Message = content,
                Icon = GetIcon(image),
            };
            var window = CreateWindow(owner, caption, control);
            CommandButton chosen = null;
            control.ButtonSelected += (s, e) =>
            {
                chosen = e.Value;
                window.DialogResult = true;
                window.Close();
            };

            var bottomBar = (DockPanel)window.BottomBar;
            bottomBar.Children.Clear();
            if (!string.IsNullOrEmpty(footer))
            {
                bottomBar.Children.Add(new TextBlock { Text = footer, TextWrapping = TextWrapping.Wrap });
            }

            window.ShowModalDialog(owner);
            chosen?.Command?.Invoke();
        }

        /// <summary>
        ///     Shows a message box. The texts given replace the labels of the Cancel button, the OK or Yes button and
        ///     the No button. Closing the box returns <paramref name="defaultResult"/> if given, else Cancel when there
        ///     is a Cancel button, No for Yes/No and OK for OK.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult? defaultResult = null, string cancelButtonText = null, string okYesButtonText = null, string noButtonText = null)
        {
            var window = CreateWindow(owner, caption, new CommandDialogControl(null) { Message = message, Icon = GetIcon(image) });
            var result = defaultResult ?? (buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel
                ? MessageBoxResult.Cancel
                : buttons == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.OK);

            var bottomBar = (DockPanel)window.BottomBar;
            bottomBar.Children.Clear();

            void AddButton(string label, MessageBoxResult buttonResult, bool isDefault, bool isCancel)
            {
                var button = new Button { Content = label, MinWidth = 100, Margin = new Thickness(10, 0, 0, 0), IsDefault = isDefault, IsCancel = isCancel };
                button.Click += (s, e) =>
                {
                    result = buttonResult;
                    window.Close();
                };
                DockPanel.SetDock(button, Dock.Right);
                bottomBar.Children.Add(button);
            }

            // Docked right, so the last added stands leftmost: added in reverse reading order.
            if (buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel)
            {
                AddButton(cancelButtonText ?? "Cancel", MessageBoxResult.Cancel, false, true);
            }

            if (buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel)
            {
                AddButton(noButtonText ?? "No", MessageBoxResult.No, false, buttons == MessageBoxButton.YesNo);
                AddButton(okYesButtonText ?? "Yes", MessageBoxResult.Yes, true, false);
            }
            else
            {
                AddButton(okYesButtonText ?? "OK", MessageBoxResult.OK, true, buttons == MessageBoxButton.OK);
            }

            bottomBar.Children.Add(new Border());
            window.ShowModalDialog(owner);
            return result;
        }

        private static DialogWindow CreateWindow(Window owner, string caption, CommandDialogControl control)
        {
            return new DialogWindow
            {
                Title = caption ?? string.Empty,
                MaxWidth = 600,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                CloseButtonVisibility = Visibility.Visible,
                Content = control,
            };
        }

        private static ImageSource GetIcon(MessageBoxImage image)
        {
            Icon icon;
            switch (image)
            {
                case MessageBoxImage.Error:
                    icon = SystemIcons.Error;
                    break;
                case MessageBoxImage.Warning:
                    icon = SystemIcons.Warning;
                    break;
                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Information:
                    icon = SystemIcons.Information;
                    break;
                default:
                    return null;
            }

            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
