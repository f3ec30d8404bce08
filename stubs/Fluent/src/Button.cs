// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Fluent
{
    /// <summary>
    /// A ribbon and backstage button: a WPF button that shows its Header (and Content, if any)
    /// and carries small and large icons, a key tip and a size definition.
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(Button));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(Button));

        public static readonly DependencyProperty LargeIconProperty =
            DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(Button));

        public static readonly DependencyProperty IsDefinitiveProperty =
            DependencyProperty.Register(nameof(IsDefinitive), typeof(bool), typeof(Button), new PropertyMetadata(true));

        public static readonly DependencyProperty KeyTipProperty =
            DependencyProperty.Register(nameof(KeyTip), typeof(string), typeof(Button));

        public static readonly DependencyProperty SizeDefinitionProperty =
            DependencyProperty.Register(nameof(SizeDefinition), typeof(string), typeof(Button), new PropertyMetadata("Large"));

        private static readonly ControlTemplate HeaderTemplate = Headered(typeof(Button), Presenter(ContentProperty));

        // Set locally: the theme style of System.Windows.Controls.Button (whose default style key this
        // button keeps) would otherwise replace the template with one that never shows Header.
        public Button()
        {
            Template = HeaderTemplate;
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public object LargeIcon
        {
            get => GetValue(LargeIconProperty);
            set => SetValue(LargeIconProperty, value);
        }

        /// <summary>Whether a click on the button in the backstage closes the backstage.</summary>
        public bool IsDefinitive
        {
            get => (bool)GetValue(IsDefinitiveProperty);
            set => SetValue(IsDefinitiveProperty, value);
        }

        public string KeyTip
        {
            get => (string)GetValue(KeyTipProperty);
            set => SetValue(KeyTipProperty, value);
        }

        public string SizeDefinition
        {
            get => (string)GetValue(SizeDefinitionProperty);
            set => SetValue(SizeDefinitionProperty, value);
        }

        /// <summary>A template showing the control's Header above the given body.</summary>
        internal static ControlTemplate Headered(System.Type type, FrameworkElementFactory body)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.AppendChild(Presenter(HeaderProperty));
            panel.AppendChild(body);
            return new ControlTemplate(type) { VisualTree = panel };
        }

        internal static FrameworkElementFactory Presenter(DependencyProperty property)
        {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty,
                new Binding(property.Name) { RelativeSource = RelativeSource.TemplatedParent });
            return presenter;
        }
    }
}
