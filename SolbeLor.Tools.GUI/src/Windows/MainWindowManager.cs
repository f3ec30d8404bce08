using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.FileManagement;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SolbeLor.Tools.GUI.Windows
{
    /// <summary>
    ///     Drives the <see cref="MainWindow"/>: its ribbon, menu, side bars and status bar, and the life-cycle of the
    ///     open file: opening a file or a blank test (after asking about unsaved changes), the current
    ///     <see cref="FileContainer"/> and the recent files.
    /// </summary>
    public abstract class MainWindowManager
    {
        private IFileContainer fileContainer;

        /// <summary>
        ///     Takes over the window and initializes it (see <see cref="Initialize"/>).
        /// </summary>
        protected MainWindowManager(MainWindow window, string menuHeader, string menuHeaderKeyTip)
        {
            this.Window = window ?? throw new ArgumentNullException(nameof(window));
            this.FileContainerChanged = new GlobalEvent<ValueChangedEventArgs<IFileContainer>>(this, nameof(this.FileContainerChanged));
            this.StatusBarItems = new ObservableCollection<Fluent.StatusBarItem>();
            this.StatusBarItems.CollectionChanged += this.StatusBarItems_CollectionChanged;
            this.Window.Loaded += (s, e) => this.WindowLoaded?.Invoke(this, EventArgs.Empty);

            this.Initialize(menuHeader, menuHeaderKeyTip);
        }

        /// <summary>
        ///     Raised when the window has been loaded.
        /// </summary>
        public event EventHandler WindowLoaded;

        public MainWindow Window { get; }

        /// <summary>
        ///     Opens, closes and backs up the files; made by <see cref="CreateFileManager"/>.
        /// </summary>
        public FileManager FileManager { get; private set; }

        /// <summary>
        ///     The open file; null when none is open. Setting it raises <see cref="FileContainerChanged"/>.
        /// </summary>
        public IFileContainer FileContainer
        {
            get => this.fileContainer;
            set
            {
                if (ReferenceEquals(this.fileContainer, value))
                {
                    return;
                }

                var oldValue = this.fileContainer;
                this.fileContainer = value;
                this.FileContainerChanged.Raise(this, new ValueChangedEventArgs<IFileContainer>(oldValue, value));
            }
        }

        /// <summary>
        ///     Raised with the old and new container when <see cref="FileContainer"/> changes.
        /// </summary>
        public GlobalEvent<ValueChangedEventArgs<IFileContainer>> FileContainerChanged { get; }

        /// <summary>
        ///     The recently opened files.
        /// </summary>
        public RecentFilesManager RecentFiles { get; set; }

        /// <summary>
        ///     Opens the file whose path is the command parameter (recent files list).
        /// </summary>
        public ICommand OpenFileCommand { get; set; }

        /// <summary>
        ///     Asks for a file and opens it.
        /// </summary>
        public ICommand OpenCommand { get; set; }

        /// <summary>
        ///     The items of the status bar, in their order.
        /// </summary>
        public ObservableCollection<Fluent.StatusBarItem> StatusBarItems { get; }

        public Expander SidebarLeft => this.Window.SidebarLeft;

        public Expander SidebarRight => this.Window.SidebarRight;

        public ICollection<Fluent.RibbonTabItem> RibbonTabs => this.Window.Ribbon.Tabs;

        public TitlebarButtons TitlebarButtons => this.Window.TitlebarButtons;

        /// <summary>
        ///     Holds the main content of the window, between the side bars.
        /// </summary>
        public ContentControl MainContent => this.Window.MainContent;

        /// <summary>
        ///     Makes <paramref name="app"/>'s main window the managed window and shows it.
        /// </summary>
        public void Show(Application app)
        {
            if (app != null)
            {
                app.MainWindow = this.Window;
            }

            this.Window.Show();
        }

        /// <summary>
        ///     Opens a file: if the open file has unsaved changes, <paramref name="discardUnsavedChanges"/> is asked
        ///     first and opening stops when it gives false. Without a path (or with <paramref name="isBlankFile"/>)
        ///     a blank test is made. The new container becomes <see cref="FileContainer"/>; the old one is not closed.
        /// </summary>
        /// <returns>Whether a file was opened.</returns>
        public virtual async Task<bool> OpenFileAsync(string path = null, Func<Task<bool>> discardUnsavedChanges = null, bool isBlankFile = false)
        {
            if (this.FileContainer != null && this.FileContainer.HasContentChanged && discardUnsavedChanges != null &&
                !await discardUnsavedChanges().ConfigureAwait(true))
            {
                return false;
            }

            var file = isBlankFile || string.IsNullOrWhiteSpace(path)
                ? this.FileManager.CreateFile()
                : await this.FileManager.OpenFileAsync(path).ConfigureAwait(true);
            if (file == null)
            {
                return false;
            }

            this.FileContainer = file;
            return true;
        }

        /// <summary>
        ///     Labels the menu and makes the <see cref="FileManager"/>. The constructor calls it; a derived class that
        ///     needs its own state first may call it again later.
        /// </summary>
        protected virtual void Initialize(string menuHeader, string menuHeaderKeyTip)
        {
            this.Window.SetMenuHeader(menuHeader, menuHeaderKeyTip);
            if (this.FileManager == null)
            {
                this.FileManager = this.CreateFileManager();
            }
        }

        /// <summary>
        ///     Makes the file manager; by default without backups.
        /// </summary>
        protected virtual FileManager CreateFileManager()
        {
            return new FileManager(null, 0);
        }

        private void StatusBarItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var items = this.Window.StatusBar.Items;
            items.Clear();
            foreach (var item in this.StatusBarItems)
            {
                items.Add(item);
            }
        }
    }
}
