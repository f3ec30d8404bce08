// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// The ribbon's application menu: shows its Content (a backstage tab control) while open and
    /// raises IsOpenChanged when it opens or closes.
    /// </summary>
    public class Backstage : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Backstage),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty CloseOnEscProperty =
            DependencyProperty.Register(nameof(CloseOnEsc), typeof(bool), typeof(Backstage), new PropertyMetadata(true));

        public static readonly DependencyProperty IsOpenAnimationEnabledProperty =
            DependencyProperty.Register(nameof(IsOpenAnimationEnabled), typeof(bool), typeof(Backstage), new PropertyMetadata(true));

        public Backstage()
        {
            Visibility = Visibility.Collapsed;
        }

        public event DependencyPropertyChangedEventHandler IsOpenChanged;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>Whether Esc closes the open backstage.</summary>
        public bool CloseOnEsc
        {
            get => (bool)GetValue(CloseOnEscProperty);
            set => SetValue(CloseOnEscProperty, value);
        }

        public bool IsOpenAnimationEnabled
        {
            get => (bool)GetValue(IsOpenAnimationEnabledProperty);
            set => SetValue(IsOpenAnimationEnabledProperty, value);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape && IsOpen && CloseOnEsc)
            {
                IsOpen = false;
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var backstage = (Backstage)d;
            backstage.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            backstage.IsOpenChanged?.Invoke(backstage, e);
        }
    }
}
