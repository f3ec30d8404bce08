using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Fluent;
using SolbeLor.Tools.FileManagement;
using SolbeLor.Tools.GUI.Properties;
using SolbeLor.Tools.GUI.Windows;
using SolbeLor.Tools.ResourceLibrary;
using MenuItem = Fluent.MenuItem;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    /// Interaction logic for RecentFilesList.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class RecentFilesList
    {
        private readonly MainWindowManager windowManager;
        private readonly RecentFilesManager recentFilesManager;
        private readonly int? recentFilesCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentFilesList"/> class.
        /// </summary>
        /// <param name="manager">
        /// The recent files manager.
        /// </param>
        /// <param name="window">
        /// The main window manager.
        /// </param>
        /// <param name="recentFilesCount">
        /// The recent files count.
        /// </param>
        public RecentFilesList(RecentFilesManager manager, MainWindowManager window, int? recentFilesCount = null)
        {
            this.InitializeComponent();

            this.windowManager = window;
            this.recentFilesManager = manager;
            this.recentFilesCount = recentFilesCount;
            // The refresh is posted to the list's dispatcher so that Items is changed only on the
            // thread that owns it, whichever thread raises FileAdded.
            this.recentFilesManager.FileAdded += (s, e) => 
                this.RecentFilesListBox.Dispatcher.InvokeAsync(this.UpdateRecentFiles);
            this.UpdateRecentFiles();
        }

        /// <summary>
        /// Updates recent files list.
        /// </summary>
        private void UpdateRecentFiles()
        {
            // Each refresh rebuilds the whole list, so entries are not repeated when this runs
            // again.
            this.RecentFilesListBox.Items.Clear();
            var recentFilesList =
                this.recentFilesManager.GetRecentFiles(this.recentFilesCount ?? Settings.Default.RecentFilesCount);
            if (recentFilesList.Count > 0)
            {
                foreach (var path in recentFilesList)
                {
                    this.RecentFilesListBox.Items.Add(this.GetRecentFileButton(path));
                }
            }
            else
            {
                // With no recent files a plain label string is shown instead of buttons, so Items
                // can hold either kind of object.
                this.RecentFilesListBox.Items.Add(ControlLabels.NoRecentFiles);
            }
        }

        /// <summary>
        /// Gets <see cref="Fluent.Button"/> object or recent file item in the list.
        /// </summary>
        /// <param name="path">
        /// The path to a recent file.
        /// </param>
        /// <returns>
        /// Returns <see cref="Fluent.Button"/> item containing icon, file name, path and context menu.
        /// </returns>
        private Fluent.Button GetRecentFileButton(string path)
        {
            // GetExtension can return null, and the empty string keeps the dictionary lookup off a
            // null key. Extensions with no registered icon fall back to "Icons.Colored.New".
            var extension = System.IO.Path.GetExtension(path) ?? string.Empty;
            var content = new IconTextPanel(
                System.IO.Path.GetFileName(path), 
                this.recentFilesManager.RecentFilesIcons.ContainsKey(extension) ? 
                this.recentFilesManager.RecentFilesIcons[extension] : "Icons.Colored.New",
                System.IO.Path.GetDirectoryName(path))
            {
                Margin = new Thickness(5, 0, 0, 0), 
                Padding = new Thickness(0, 0, 10, 0), 
                ToolTip = new System.Windows.Controls.ToolTip()
                {
                    Content = path, 
                    MaxWidth = 1000
                }
            };
            // MaxWidth follows the list's ActualWidth, so long names are kept inside the visible
            // width instead of widening the list.
            content.SetBinding(
                FrameworkElement.MaxWidthProperty,
                new System.Windows.Data.Binding("ActualWidth") { Source = this.RecentFilesListBox });
            var button = new Fluent.Button()
            {
                Header = content
            };
            // A resource reference rather than a one-time lookup, so the style follows resource
            // changes at run time.
            button.SetResourceReference(FrameworkElement.StyleProperty, "Styles.Button.HomeScreenRecentFile");
            button.Command = this.windowManager.OpenFileCommand;
            button.CommandParameter = path;
            button.ContextMenu = new System.Windows.Controls.ContextMenu();
            var openFolderLocationMenuItem = new MenuItem { Header = ControlLabels.OpenPath };
            openFolderLocationMenuItem.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icons.Colored.Open");
            // Opens the file's folder through the shell. A null directory name, as for a root
            // path, becomes an empty string.
            openFolderLocationMenuItem.Click += (s, e) => Process.Start(System.IO.Path.GetDirectoryName(path) ?? string.Empty);
            button.ContextMenu.Items.Add(openFolderLocationMenuItem);
            return button;
        }

        /// <summary>
        /// Handles mouse left button up event for folder icon, executes window manager open command.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void FolderIcon_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The command runs only when it reports that it can execute.
            if (this.windowManager.OpenCommand.CanExecute(null))
            {
                this.windowManager.OpenCommand.Execute(null);
            }
        }

        /// <summary>
        /// Refreshing whenever the control becomes visible picks up files added while it was
        /// hidden.
        /// </summary>
        private void RecentFilesList_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.UpdateRecentFiles();
            }
        }
    }
}
