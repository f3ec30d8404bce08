using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.NavigationPane.Controls {
    /// <summary>
    /// The left side of a <see cref="NavigationPaneItem"/>: an optional checkbox, the icon and the header content.
    /// </summary>
    public class NavigationPaneItemHeader : UserControl {
        private readonly ContentPresenter headerPresenter;

        /// <summary>
        /// The checkbox shown when <see cref="IsCheckable"/> is set.
        /// </summary>
        public CheckBox CheckBox { get; }

        /// <summary>
        /// The icon in front of the header.
        /// </summary>
        public Image Icon { get; }

        /// <summary>
        /// The displayed header (usually a string).
        /// </summary>
        public object HeaderContent {
            get => this.headerPresenter.Content;
            set => this.headerPresenter.Content = value;
        }

        /// <summary>
        /// Whether the checkbox is shown.
        /// </summary>
        public bool IsCheckable {
            get => this.CheckBox.Visibility == Visibility.Visible;
            set => this.CheckBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public NavigationPaneItemHeader() {
            this.CheckBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0), Visibility = Visibility.Collapsed };
            this.Icon = new Image { Width = 16, Height = 16, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            this.headerPresenter = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };

            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            panel.Children.Add(this.CheckBox);
            panel.Children.Add(this.Icon);
            panel.Children.Add(this.headerPresenter);
            this.Content = panel;
        }
    }
}
