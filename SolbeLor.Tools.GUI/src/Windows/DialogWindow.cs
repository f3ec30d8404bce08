/*
 * Builds a dialog frame entirely in code. The constructor installs a template that docks a
 * presenter for BottomBar below the content, then fills BottomBar with a dock panel holding a
 * default OK button. ShowModalDialog picks an owner, or falls back to centring on the screen,
 * before showing the dialog modally. CloseButtonVisibility reaches the native window style when
 * the window's handle is created and on each later change; a change made before a handle exists is
 * skipped and picked up at source initialization.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace SolbeLor.Tools.GUI.Windows
{
    /// <summary>
    ///     A dialog frame: the content above a bottom bar of buttons. By default the bottom bar is a
    ///     <see cref="DockPanel"/> holding an OK button that closes the dialog with result true.
    /// </summary>
    public class DialogWindow : Window
    {
        public static readonly DependencyProperty BottomBarProperty = DependencyProperty.Register(nameof(BottomBar), typeof(UIElement), typeof(DialogWindow));

        /// <summary>
        /// Defaults to Visible; the change callback only has an effect once a native handle exists,
        /// so earlier values wait for OnSourceInitialized.
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register(
            nameof(CloseButtonVisibility), typeof(Visibility), typeof(DialogWindow), new PropertyMetadata(Visibility.Visible, OnCloseButtonVisibilityChanged));

        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read and write the style word;
        /// WsSysMenu is the one bit set or cleared in it.
        /// </summary>
        private const int GwlStyle = -16;
        private const int WsSysMenu = 0x80000;

        public DialogWindow()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            // Because the template comes from CreateTemplate, BottomBar is shown without any XAML
            // style.
            this.Template = CreateTemplate();

            var okButton = new Button { Content = "OK", MinWidth = 100, IsDefault = true };
            okButton.Click += (s, e) =>
            {
                this.DialogResult = true;
                this.Close();
            };
            DockPanel.SetDock(okButton, Dock.Right);
            // LastChildFill false keeps the right-docked OK button at its MinWidth instead of
            // stretching it across the bar. Derived dialogs add their buttons to this panel, as
            // InputDialog does by casting BottomBar to DockPanel.
            var bottomBar = new DockPanel { LastChildFill = false };
            bottomBar.Children.Add(okButton);
            this.BottomBar = bottomBar;
        }

        /// <summary>
        ///     The bar below the content, holding the dialog's buttons.
        /// </summary>
        public UIElement BottomBar
        {
            get => (UIElement)this.GetValue(BottomBarProperty);
            set => this.SetValue(BottomBarProperty, value);
        }

        /// <summary>
        ///     Whether the title bar shows the close button (and system menu).
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get => (Visibility)this.GetValue(CloseButtonVisibilityProperty);
            set => this.SetValue(CloseButtonVisibilityProperty, value);
        }

        /// <summary>
        ///     Shows the dialog modally over <paramref name="owner"/> (if it is shown) and returns how it was closed.
        /// </summary>
        public virtual bool? ShowModalDialog(Window owner)
        {
            // A null, hidden or self owner is not used. With CenterOwner startup and no owner
            // there would be nothing to centre on, so CenterScreen is used instead.
            if (owner != null && !ReferenceEquals(owner, this) && owner.IsVisible)
            {
                this.Owner = owner;
            }
            else if (this.WindowStartupLocation == WindowStartupLocation.CenterOwner && this.Owner == null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return this.ShowDialog();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The handle exists from here on, so a CloseButtonVisibility set in a constructor or
            // initializer is applied now.
            this.ApplyCloseButtonVisibility();
        }

        private static void OnCloseButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialogWindow)d).ApplyCloseButtonVisibility();
        }

        private void ApplyCloseButtonVisibility()
        {
            var handle = new WindowInteropHelper(this).Handle;
            // Before OnSourceInitialized there is no handle; returning here leaves the style to be
            // applied there.
            if (handle == IntPtr.Zero)
            {
                return;
            }

            var style = GetWindowLong(handle, GwlStyle);
            // Only the WsSysMenu bit changes and all other style bits are kept. For example, style
            // 0x00C80000 with Collapsed gives 0x00C00000, and with Visible it stays 0x00C80000.
            style = this.CloseButtonVisibility == Visibility.Visible ? style | WsSysMenu : style & ~WsSysMenu;
            SetWindowLong(handle, GwlStyle, style);
        }

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            var adorner = new FrameworkElementFactory(typeof(AdornerDecorator));
            var dock = new FrameworkElementFactory(typeof(DockPanel));

            var bottomBar = new FrameworkElementFactory(typeof(ContentPresenter));
            // The bottom bar is appended before the content, so DockPanel docks it first and the
            // content, as the last child, fills the rest. The bar has no top margin because the
            // content's margin of 12 already spaces it.
            bottomBar.SetValue(DockPanel.DockProperty, Dock.Bottom);
            bottomBar.SetValue(FrameworkElement.MarginProperty, new Thickness(12, 0, 12, 12));
            // TemplateBinding ties the presenter to BottomBar, so assigning a new element swaps
            // the whole bar.
            bottomBar.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BottomBarProperty));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.MarginProperty, new Thickness(12));

            dock.AppendChild(bottomBar);
            dock.AppendChild(content);
            // The template replaces the default Window template, so this decorator supplies the
            // adorner layer that content such as validation marks draws into.
            adorner.AppendChild(dock);
            border.AppendChild(adorner);
            return new ControlTemplate(typeof(DialogWindow)) { VisualTree = border };
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
