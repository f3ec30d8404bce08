namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Chart
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows;

    using Common.DataManagement;
    using Common.Enumerations;
    using Common.Helper;
    using Common.Interfaces;

    using SolbeLor.Tools.Common.EventManagement;

    /// <summary>
    ///     Interaction logic for ChartPanel.xaml.
    /// </summary>
    public partial class ChartPanel
    {
        #region Data

        private readonly Grid chartAndCursorPanel;
        private readonly CursorGridManager cursorGridManager;
        private GlobalEventHandler<EventArgs<ChartView>> cursorGridStructureChangedHandler;
        private ScrollViewer cursorGridScrollViewer;
        private GridSplitter gridSplitter;
        private ScrollBar cursorGridScrollViewerHorizontalScrollBar;
        private CursorGrid cursorGrid;
        private bool isCursorGridHeightInitialized;
        private double? desiredRowHeight;
        private ChartView chartView;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ChartPanel" /> class.
        /// </summary>
        public ChartPanel(ISpectanoApp spectanoApp, ChartView view)
        {
            this.InitializeComponent();
            this.chartView = view;
            // Call order fixes the rows, because each Append method uses the current child count
            // as its row index. Main gets the cursor grid in row 0, the splitter in row 1 and the
            // chart in row 2. Add gets the cursor grid in row 0 and the chart in row 1.
            this.chartAndCursorPanel = this.CreateGrid(view);
            this.AppendCursorGrid(spectanoApp, view, this.chartAndCursorPanel);
            this.AppendChart(spectanoApp, view, this.chartAndCursorPanel);

            this.Content = this.chartAndCursorPanel;

            // The subscription is made only after the panel is built, because the handler writes
            // to cursorGridScrollViewer and gridSplitter. The direct call then sets the initial
            // visibility.
            this.cursorGridManager = spectanoApp.GlobalDataManager.Get<CursorGridManager>(true);
            this.cursorGridStructureChangedHandler = new GlobalEventHandler<EventArgs<ChartView>>(this, this.CursorGridManager_ChartStructureHasChanged, 100, false);
            this.cursorGridManager.CursorGridStructureChanged.Subscribe(this.cursorGridStructureChangedHandler);
            this.InitializeCursorGrid(view);
        }

        #endregion

        #region Methods

        /// <summary>
        /// reinitializes the cursorgrid when the Cursorgrid is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CursorGridManager_ChartStructureHasChanged(object sender, EventArgs<ChartView> args)
        {
            // The event may be raised off the UI thread. Invoke marshals the update and blocks the
            // raiser until it is done.
            this.Dispatcher?.Invoke((Action)(() => this.InitializeCursorGrid(args.Value)));
        }

        /// <summary>
        /// Initializes CursorGrid according to the cursors in the CursorGrid with the calling chart view.
        /// </summary>
        /// <param name="view">The view.</param>
        private void InitializeCursorGrid(ChartView view)
        {
            // The manager broadcasts for every chart view, so only the panel built for that view
            // reacts.
            if (view != this.chartView)
            {
                return;
            }

            var cursorGridVisibility        = this.cursorGridManager.Rows.Any() ? Visibility.Visible : Visibility.Collapsed;
            this.cursorGridScrollViewer.Visibility = cursorGridVisibility;

            // Only Main has a splitter. The Add view stops after toggling the scroll viewer.
            if (this.gridSplitter == null)
            {
                return;
            }

            this.gridSplitter.IsEnabled = cursorGridVisibility == Visibility.Visible;
            this.gridSplitter.Visibility     = cursorGridVisibility;
            // Once InitializeSplitterPosition has set a fixed row height, collapsing the content
            // no longer shrinks the row, so the else branch forces it to 0 to give the chart all
            // the space.
            if (cursorGridVisibility == Visibility.Visible)
            {
                // Clearing the flag lets InitializeSplitterPosition set Height again, not just
                // MaxHeight.
                this.isCursorGridHeightInitialized = false;
                this.InitializeSplitterPosition();
            }
            else
            {
                // Just a trick: We need only the chart.
                this.chartAndCursorPanel.RowDefinitions[0].Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Gets the CursorGrid and puts it in an ScrollViewer. Then it changes the Grid of the ChartPanel.chartAndCursorPanel.
        /// </summary>
        private void AppendCursorGrid(ISpectanoApp spectanoApp, ChartView view, Panel panel)
        {
            this.cursorGrid = new CursorGrid(spectanoApp, view);

            // Only Main has a resizable cursor row, so only Main sizes it once the grid is loaded.
            if (view == ChartView.Measurement)
            {
                this.cursorGrid.Loaded += this.CursorGrid_Loaded;
            }

            // The air reference view is capped at 85. Main is bounded by its row's MaxHeight instead.
            this.cursorGridScrollViewer = new ScrollViewer
                                          {
                                              MaxHeight = view == ChartView.AirReference ? 85 : double.PositiveInfinity,
                                              VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                              HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                                              Content = this.cursorGrid,
                                              VerticalAlignment = VerticalAlignment.Stretch,
                                          };
            // This returns null while the template is not applied. InitializeSplitterPosition
            // retries the lookup.
            this.cursorGridScrollViewerHorizontalScrollBar = this.GetHorizontalScrollBar(this.cursorGridScrollViewer);

            var elementRow = panel.Children.Count;

            // Add CursorGrid
            Grid.SetRow(this.cursorGridScrollViewer, elementRow);
            Grid.SetColumn(this.cursorGridScrollViewer, 0);
            panel.Children.Add(this.cursorGridScrollViewer);
        }

        /// <summary>
        /// Gets the chart and puts it in an Border. Then it changes the Grid of the ChartPanel.chartAndCursorPanel.
        /// </summary>
        private void AppendChart(ISpectanoApp spectanoApp, ChartView view, Panel panel)
        {
            var elementRow = panel.Children.Count;

            // Add Splitter:
            if (view == ChartView.Measurement)
            {
                this.gridSplitter = new GridSplitter
                                    {
                                        HorizontalAlignment = HorizontalAlignment.Stretch,
                                        Height = 5,
                                    };

                // FindResource throws if the key is missing. The splitter is not in the tree yet,
                // so the lookup falls back to application resources.
                this.gridSplitter.Background = this.gridSplitter.FindResource("Brushes.OmicronBlue.SemiLight") as Brush;
                Grid.SetRow(this.gridSplitter, elementRow);
                Grid.SetColumn(this.gridSplitter, 0);
                panel.Children.Add(this.gridSplitter);
            }

            elementRow = panel.Children.Count;

            // Add Chart:
            var chart = new BaseChartControl(spectanoApp, view);
            Grid.SetRow(chart, elementRow);
            Grid.SetColumn(chart, 0);
            panel.Children.Add(chart);
        }

        /// <summary>
        /// Gets the HorizontalScrollBar of the CursorGrid. 
        /// </summary>
        /// <param name="scrollViewer">The ScrollViewer of the CursorGrid.</param>
        /// <returns>The ScrollBar, or null if it is not found.</returns>
        private ScrollBar GetHorizontalScrollBar(Control scrollViewer)
        {
            return scrollViewer.Template.FindName("PART_HorizontalScrollBar", this.cursorGridScrollViewer) as ScrollBar;
        }

        /// <summary>
        /// Creates a Grid with rows for the cursor grid and the chart.
        /// </summary>
        /// <param name="view">The ChartView of the grid.</param>
        /// <returns>The Grid.</returns>
        private Grid CreateGrid(ChartView view)
        {
            // The view is part of the name so the Main and Add grids get different names.
            var grid = new Grid
                       {
                           Name             = $"chartAndCursorPanel{view}",
                           UseLayoutRounding = true
                       };

            if (view == ChartView.Measurement)
            {
                // The MaxHeight of 100 is only a starting value. InitializeSplitterPosition
                // replaces it.
                grid.RowDefinitions.Add(new RowDefinition
                                        {
                                            Height = new GridLength(1, GridUnitType.Auto),
                                            MinHeight = 0,
                                            MaxHeight = 100
                                        });
                // This Auto row holds the 5-pixel splitter.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)});
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});
                grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});

                // ChartView == Add.
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            return grid;
        }

        /// <summary>
        /// Sets the height of the cursor grid scrollviewer and grid splitter.
        /// </summary>
        private void InitializeSplitterPosition()
        {
            var cursorGridRowDefinition = this.chartAndCursorPanel.RowDefinitions.First();
            var desiredHeight           = this.cursorGrid.DesiredSize.Height;

            // A zero desired size means the grid has not been measured yet. Returning before the
            // flag is set lets the Loaded call size it later.
            if (desiredHeight.Equals(0))
            {
                return;
            }

            if (this.cursorGridScrollViewerHorizontalScrollBar == null)
            {
                this.cursorGridScrollViewerHorizontalScrollBar = this.GetHorizontalScrollBar(this.cursorGridScrollViewer);
            }

            // If the ScrollBar is shown, take into account its height.
            var horizontalScrollBarHeight = 0.0;
            if (this.cursorGridScrollViewerHorizontalScrollBar?.IsVisible ?? false)
            {
                horizontalScrollBarHeight = this.cursorGridScrollViewerHorizontalScrollBar.Height;
            }

            // This counts one row beyond CursorGridControl.Rows.
            var rowCount = this.cursorGrid.CursorGridControl.Rows.Count + 1;

            // Calculate row height only once - the first time:
            if (this.desiredRowHeight == null)
            {
                // Measured once, so later calls reuse the first per-row height.
                this.desiredRowHeight = this.cursorGrid.CursorGridControl.DesiredSize.Height / rowCount;
            }

            var cursorGridRowHeight = this.desiredRowHeight ?? CommonDefinitions.DesiredCursorGridRowHeight;
            // Example: desired height 120 with 3 rows gives rowCount 4 and a row height of 30.
            // With a 17 scrollbar, minHeight is 137 and maximalHeight is 197.
            var minHeight           = (cursorGridRowHeight * rowCount) + horizontalScrollBarHeight;
            var maximalHeight       = horizontalScrollBarHeight + (cursorGridRowHeight * 6);

            // MaxHeight never drops below what fits all rows, so the splitter can still expand to
            // show every row. With rowCount 8 and row height 30, this is 257.
            cursorGridRowDefinition.MaxHeight = Math.Max(minHeight, maximalHeight);

            // After the first sizing, only MaxHeight is updated, so a height set by dragging the
            // splitter is kept.
            if (this.isCursorGridHeightInitialized)
            {
                return;
            }

            this.isCursorGridHeightInitialized = true;
            // Up to 5 rows are shown in full. Beyond that, six row heights are shown and the rest
            // scroll.
            cursorGridRowDefinition.Height     = rowCount <= 5 ? new GridLength(minHeight) : new GridLength(maximalHeight);
        }

        #endregion

        #region EventHandling

        /// <summary>
        ///     Handles the Loaded event of the CursorGrid.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void CursorGrid_Loaded(object sender,
                                       RoutedEventArgs e)
        {
            this.InitializeSplitterPosition();
        }

        #endregion
    }
}
