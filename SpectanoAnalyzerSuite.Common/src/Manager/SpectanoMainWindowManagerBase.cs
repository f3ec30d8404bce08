/*
 * Serves as the base for the app's main window manager. The constructor creates a new MainWindow
 * and passes it, with the menu header labels, to the base class, then calls Initialize with the
 * same labels. The class keeps the owning app and exposes the window and its menu state. Status
 * bar text, progress display, file opening, chart selection and async initialization are left to
 * derived classes.
 */
using SolbeLor.Tools.GUI.Windows;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.NavigationPane.Controls;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace SpectanoAnalyzerSuite.Common.Manager
{
    public abstract class SpectanoMainWindowManagerBase : MainWindowManager
    {
        #region Properties

            #region Public

                public ISpectanoApp SpectanoApp { get; }
                public Window MainWindow => Window;

                public bool IsMenuOpen
                {
                    get => Window.IsMenuOpen;
                    // The setter queues the change on the window's dispatcher and returns at once,
                    // so a read right after setting can still see the old value; if Window is
                    // null, nothing is queued.
                    set =>
                        Window?.Dispatcher?.InvokeAsync(() => Window.IsMenuOpen = value);
                }

                public NavigationPane.Controls.NavigationPane NavigationPane { get; protected set; }

                public abstract string RightStatusBarText { get; set; }
                public abstract object RightStatusBarToolTip { get; set; }
                public abstract int MaximumNumberOfMeasurements { get; }

            #endregion

        #endregion

        #region Constructor(s)

            protected SpectanoMainWindowManagerBase(ISpectanoApp app) : base(new MainWindow(), ControlLabels.MenuHeader, ControlLabels.MenuHeaderKeyTip)
            {
                SpectanoApp = app;
                Initialize(ControlLabels.MenuHeader, ControlLabels.MenuHeaderKeyTip);
            }

        #endregion

        #region Methods

            #region Abstract

                public abstract void SelectGraphAndResultTable(Enumerations.ChartView chartView);

                public abstract System.Threading.Tasks.Task<bool> OpenFileAsync(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer file);

                public abstract void SetProgress(double currentProgress);
                public abstract void SetProgress(double currentProgress, Brush progressBrush);
                public abstract void HideProgress();

                public abstract System.Threading.Tasks.Task InitializeAsync(bool prepareWelcomeBackstage);
            #endregion

        #endregion
    }

}
