/*
 * Builds a WPF grid view with two fixed leading columns, a cursor header and a test point value,
 * followed by one column per IColumn whose cells bind to ICursor.Cells by that column's index.
 * Callers set Columns, Rows and TestPointName, then call InitializeGrid. It prepares each row's
 * cells, then on the UI dispatcher reuses or creates the grid columns, sizes them from measured
 * text, drops surplus columns and binds Rows as the item source. All widths come from
 * MeasureString, which lays text out in the font of TextBlockStyleReference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.CursorGrid.Helper;
using SolbeLor.Tools.CursorGrid.Interfaces;
using Exceptions = SolbeLor.Tools.ResourceLibrary.Exceptions;

namespace SolbeLor.Tools.CursorGrid
{
    /// <summary>
    ///     Interaction logic for CursorGridControl.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class CursorGridControl
    {
        public List<IColumn> Columns { get; set; }
        public List<ICursor> Rows { get; set; }

        public string TestPointName
        {
            get => (string) GetValue(TestPointNameProperty);
            set => SetValue(TestPointNameProperty, value);
        }

        public static readonly DependencyProperty TestPointNameProperty = DependencyProperty.Register(
            nameof(TestPointName), typeof(string), typeof(CursorGridControl), new PropertyMetadata(null));

        public CursorGridControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns without effect when Columns or Rows is unset. With an empty Rows list, First()
        /// throws inside the try, the catch logs it, and EndInit still runs.
        /// </summary>
        public void InitializeGrid()
        {
            if (Columns == null || Rows == null)
                return;

            // PrepareCells runs on the calling thread before any grid column or binding is built.
            Rows.ForEach(r => r.PrepareCells(Columns));

            // Invoke blocks until the UI work is done, since GridView columns may only be changed
            // on the dispatcher thread.
            Dispatcher.Invoke(() =>
            {
                ListViewCursors.BeginInit();
                try
                {
                    GridViewColumn gvHeaderColumn;
                    GridViewColumn gvNameColumn;

                    // The first call creates the two fixed columns; later calls reuse columns 0
                    // and 1 and only refresh the test point header text.
                    if (GridViewCursors.Columns.Count == 0)
                    {
                        gvHeaderColumn = new GridViewColumn {Width = double.NaN, CellTemplate = FindResource("Templates.CursorHeader") as DataTemplate};
                        GridViewCursors.Columns.Add(gvHeaderColumn);

                        gvNameColumn = new GridViewColumn {Header = TestPointName, CellTemplate = FindResource("Templates.TestPoint") as DataTemplate};
                        GridViewCursors.Columns.Add(gvNameColumn);
                    }
                    else
                    {
                        gvHeaderColumn = GridViewCursors.Columns[0];
                        gvNameColumn = GridViewCursors.Columns[1];
                        gvNameColumn.Header = TestPointName;
                    }

                    gvHeaderColumn.Width = CalculateCursorNameColumnWidth();
                    // The test point column is sized from the row with the largest
                    // DisplayResolution.
                    var maxTestNameCell = Rows.OrderByDescending(r => r.TestPointCell.DisplayResolution).First().TestPointCell;
                    var maxTestNameWidth = MeasureString(TestPointName).Width;
                    // A worst-case sample value: with resolution 3 and unit "V", F3 formats 0 as
                    // "0.000", giving "-000.000 MV".
                    var maxTestNameValueWidth = MeasureString($"-00{0d.ToString($"F{maxTestNameCell.MaxDisplayResolution ?? maxTestNameCell.DisplayResolution ?? 3}")} M{maxTestNameCell.Unit}").Width;
                    // Adds 15 units of padding to the wider of header and sample value.
                    gvNameColumn.Width = Math.Max(maxTestNameWidth, maxTestNameValueWidth) + 15;

                    // Data columns start at grid index 2, after the two fixed columns.
                    var gridIndex = 2;
                    foreach (var bc in Columns)
                    {
                        TaggedGridViewColumn gvColumn;
                        // An existing TaggedGridViewColumn at this index is reused with its
                        // template, and only its BaseColumn is swapped.
                        if (GridViewCursors.Columns.Count <= gridIndex)
                        {
                            var gcc = new FrameworkElementFactory(typeof(GUI.Controls.Grid.GridCellControl));
                            var template = new DataTemplate(typeof(ICursor)) {VisualTree = gcc};
                            // The path uses bc.Index, not gridIndex; for Index 4 it reads
                            // "Cells[4]".
                            gcc.SetBinding(GUI.Controls.Grid.GridCellControl.CellProperty, new Binding($"{nameof(ICursor.Cells)}[{bc.Index}]"));
                            gcc.SetBinding(GUI.Controls.Grid.GridCellControl.IsRowEnabledProperty, new Binding(nameof(ICursor.IsEnabled)));

                            gvColumn = new TaggedGridViewColumn {BaseColumn = bc, CellTemplate = template};
                            GridViewCursors.Columns.Add(gvColumn);
                        }
                        else
                        {
                            gvColumn = (TaggedGridViewColumn) GridViewCursors.Columns[gridIndex];
                            gvColumn.BaseColumn = bc;
                        }

                        // Value width is estimated from the first row's cell for this column only.
                        var maxCell = Rows.First().Cells[bc.Index];
                        var maxHeaderWidth = MeasureString(bc.Title).Width;
                        var maxValueWidth = MeasureString($"-00{0d.ToString($"F{maxCell.MaxDisplayResolution ?? maxCell.DisplayResolution ?? 3}")} M{maxCell.Unit}").Width;
                        gvColumn.Width = Math.Max(maxHeaderWidth, maxValueWidth) + 15;

                        ++gridIndex;
                    }

                    // Removes columns left over from an earlier call that had more Columns.
                    while (gridIndex < GridViewCursors.Columns.Count)
                        GridViewCursors.Columns.RemoveAt(gridIndex);

                    ListViewCursors.ItemsSource = Rows;
                }
                catch (Exception ex)
                {
                    Log.Write(() => Exceptions.UnhandledException, "GUI", LogLevel.Error, this, ex);
                }

                ListViewCursors.EndInit();
            });
        }

        /// <summary>
        /// Measures the check box template unconstrained to get its width. For each row, it takes
        /// the first cell's cursor title and adds the check box width when the cursor's enabled
        /// state is changeable. The widest result is rounded up plus 20, so 87.3 becomes 108. A NaN
        /// return leaves the GridViewColumn auto-sized when no title was measured.
        /// </summary>
        private double CalculateCursorNameColumnWidth()
        {
            var dummy = new CheckBox{Template = (ControlTemplate) FindResource("Templates.CheckBox")};
            dummy.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var checkBoxWidth = dummy.DesiredSize.Width;
            double maxWidth = 0;

            foreach (var cursor in Rows)
            {
                var cell = cursor.Cells.FirstOrDefault();

                if (cell?.Cursor?.Title == null)
                    continue;

                var cursorNameWidth = MeasureString(cell.Cursor.Title).Width;
                if (cell.Cursor?.IsEnabledChangeable ?? false)
                    cursorNameWidth += checkBoxWidth;

                maxWidth = Math.Max(maxWidth, cursorNameWidth);
            }

            if (maxWidth > 0)
                maxWidth = Math.Ceiling(maxWidth) + 20;
            return (maxWidth <= 0) ? double.NaN : maxWidth;
        }

        /// <summary>
        /// Lays out the text in the current UI culture with the family, style, weight, stretch and
        /// size of TextBlockStyleReference, and logs each width at Debug level.
        /// </summary>
        private Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(candidate,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(TextBlockStyleReference.FontFamily, TextBlockStyleReference.FontStyle, TextBlockStyleReference.FontWeight, TextBlockStyleReference.FontStretch),
                TextBlockStyleReference.FontSize,
                Brushes.Black);

            Log.Write(() => $"Column-Width for '{candidate}': {formattedText.Width}", "GUI", LogLevel.Debug, this);

            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
