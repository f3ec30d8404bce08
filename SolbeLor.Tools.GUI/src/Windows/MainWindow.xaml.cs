using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeLor.Tools.GUI.Controls.Backstage;

namespace SolbeLor.Tools.GUI.Windows
{
    /// <summary>
    ///     The application window: ribbon with its menu (the backstage), side bars left and right of the main
    ///     content, status bar, and overlays that grey or white out the window while it is busy.
    /// </summary>
    public partial class MainWindow
    {
        private int isWhiteOut;
        private int isGrayedOut;

        public MainWindow()
        {
            this.InitializeComponent();
            this.ribbon.Menu = this.backstageMenu;
        }

        public Fluent.Ribbon Ribbon => this.ribbon;

        /// <summary>
        ///     The tab control shown in the ribbon's menu.
        /// </summary>
        public StartScreenBackstageTabControl Backstage => this.backstage;

        public Fluent.StatusBar StatusBar => this.statusBar;

        public TitlebarButtons TitlebarButtons => this.titlebarButtons;

        public Expander SidebarLeft => this.sidebarLeft;

        public Expander SidebarRight => this.sidebarRight;

        public ContentControl MainContent => this.mainContent;

        /// <summary>
        ///     Labels the button that opens the menu; Alt and the key tip open it from the keyboard.
        /// </summary>
        internal void SetMenuHeader(string header, string keyTip)
        {
            this.menuButton.Content = header;
            if (!string.IsNullOrEmpty(keyTip))
            {
                AccessKeyManager.Register(keyTip, this.menuButton);
                System.Windows.Automation.AutomationProperties.SetAccessKey(this.menuButton, keyTip);
            }
        }

        /// <summary>
        ///     Whether the menu (backstage) is open.
        /// </summary>
        public bool IsMenuOpen
        {
            get => this.backstageMenu.IsOpen;
            set => this.backstageMenu.IsOpen = value;
        }

        /// <summary>
        ///     Shows the wait cursor over the window while set.
        /// </summary>
        public bool IsBusy
        {
            get => this.ForceCursor;
            set
            {
                this.Cursor = value ? Cursors.Wait : null;
                this.ForceCursor = value;
            }
        }

        /// <summary>
        ///     How many operations white out the window; it is whited out while the count is above zero.
        /// </summary>
        public int IsWhiteOut
        {
            get => this.isWhiteOut;
            set
            {
                this.isWhiteOut = value;
                this.whiteOut.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        ///     How many operations grey out the window below the menu; it is greyed out while the count is above zero.
        /// </summary>
        public int IsGrayedOut
        {
            get => this.isGrayedOut;
            set
            {
                this.isGrayedOut = value;
                this.grayOut.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
