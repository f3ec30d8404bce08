/*
 * A backstage tab control whose template and title bar let the user move and resize the window.
 * The title bar is a Label created in the constructor. Pressing the left button on it starts a
 * window drag, and double-clicking toggles between maximized and normal unless the window is
 * minimized. The isDragging flag is shared by the handlers: the button-down handler sets it, and
 * button up, mouse leave, or a move with the button released clears it. A move while the flag is
 * set and the window is maximized first restores the window and then continues the drag, so a
 * maximized window can be pulled off its full-screen state.
 */
using System.Windows;
using System.Windows.Controls;
using Fluent;

namespace SolbeLor.Tools.GUI.Controls.Backstage
{
    public class StartScreenBackstageTabControl : BackstageTabControl
    {
        public UIElement Header
        {
            get => (UIElement)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(UIElement), typeof(StartScreenBackstageTabControl));

        public bool UseCustomHeader
        {
            get => (bool)GetValue(UseCustomHeaderProperty);
            set => SetValue(UseCustomHeaderProperty, value);
        }

        public static readonly DependencyProperty UseCustomHeaderProperty = DependencyProperty.Register(nameof(UseCustomHeader), typeof(bool), typeof(StartScreenBackstageTabControl));

        public UIElement TitleBar
        {
            get => (UIElement)GetValue(TitleBarProperty);
            set => SetValue(TitleBarProperty, value);
        }

        public static readonly DependencyProperty TitleBarProperty = DependencyProperty.Register(nameof(TitleBar), typeof(UIElement), typeof(StartScreenBackstageTabControl));

        public StartScreenBackstageTabControl()
        {
            SetResourceReference(TemplateProperty, "Templates.StartScreenBackstageTabControl");
            // The constructor replaces any earlier TitleBar value with a new Label, and all
            // handlers below attach to that Label.
            TitleBar = new Label();
            TitleBar.MouseLeftButtonDown += (s, e) =>
            {
                isDragging = true;
                // DragMove runs only if the control is already inside a Window.
                Window.GetWindow(this)?.DragMove();
            };
            ((Label)TitleBar).MouseDoubleClick += (s, e) =>
            {
                Window? window = Window.GetWindow(this);
                // The pattern is false for a null window, so double-clicking a detached control
                // does nothing.
                if (window is {WindowState: not WindowState.Minimized})
                {
                    window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                }
            };
            TitleBar.MouseMove += (s, e) =>
            {
                Window? window = Window.GetWindow(this);
                if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
                    isDragging = false;
                }

                // The handler continues only when a drag started on this title bar and the window
                // is maximized. An ordinary drag of a normal window is left to the DragMove
                // already begun on button down.
                if (!isDragging || window?.WindowState != WindowState.Maximized)
                {
                    return;
                }

                window.WindowState = WindowState.Normal;
                // Next few lines of code are for dual monitor to prevent workspace from sliding to second monitor when dragging a just unmaximized window to very top of screen.
                if (window.Top > System.Windows.Forms.Control.MousePosition.Y)
                {
                    window.Top = 0;
                }

                // The left button is known to be pressed here, because otherwise isDragging would
                // have been cleared above.
                window.DragMove();
            };
            TitleBar.MouseLeave += (s, e) => { isDragging = false; };
            TitleBar.MouseLeftButtonUp += (s, e) => { isDragging = false; };
        }

        /// <summary>
        /// Set by button down and cleared by button up, mouse leave, or a move with the button
        /// released.
        /// </summary>
        private bool isDragging = false;
    }
}
