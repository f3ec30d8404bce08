using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolbeLor.Tools.GUI.Controls.Backstage
{
    /// <summary>
    ///     A page of the <see cref="StartScreenTabControl"/>: whether the control shows its header and badge while
    ///     it is selected, and a command run when it is selected.
    /// </summary>
    public class StartScreenTabItem : TabItem
    {
        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register(nameof(ShowHeader), typeof(bool), typeof(StartScreenTabItem), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowBadgeProperty = DependencyProperty.Register(nameof(ShowBadge), typeof(bool), typeof(StartScreenTabItem), new PropertyMetadata(false));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(StartScreenTabItem));

        public bool ShowHeader
        {
            get => (bool)this.GetValue(ShowHeaderProperty);
            set => this.SetValue(ShowHeaderProperty, value);
        }

        public bool ShowBadge
        {
            get => (bool)this.GetValue(ShowBadgeProperty);
            set => this.SetValue(ShowBadgeProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }
    }
}
