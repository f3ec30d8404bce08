using System.Windows;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     Shows a message box in front of the application.
    /// </summary>
    public static class MessageDialog
    {
        public static MessageBoxResult Show(string message)
        {
            return Show(Application.Current?.MainWindow, message, string.Empty, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(Application.Current?.MainWindow, message, caption, button, image);
        }

        /// <summary>
        ///     Shows the message modal to <paramref name="owner"/>; without a visible owner it is shown on its own.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return owner != null && owner.IsVisible
                ? MessageBox.Show(owner, message, caption ?? string.Empty, button, image)
                : MessageBox.Show(message, caption ?? string.Empty, button, image);
        }
    }
}
