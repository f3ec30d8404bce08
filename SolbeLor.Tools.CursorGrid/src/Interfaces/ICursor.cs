using System.Collections.Generic;
using System.Windows.Controls;
using JetBrains.Annotations;
using SolbeLor.Tools.Common.Interfaces;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.GUI.Interfaces;

namespace SolbeLor.Tools.CursorGrid.Interfaces
{
    /// <summary>
    /// One row of the cursor table: a test point with its unit, a line style, an on/off switch and
    /// one cell per data column.
    /// </summary>
    public interface ICursor : IGlobalNotifyPropertyChanged, IBalloonTipHost
    {
        /// <summary>
        /// Is enabled
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Is enabled changeable
        /// </summary>
        bool IsEnabledChangeable { get; }

        /// <summary>
        /// Title of cursor
        /// </summary>
        [NotNull]
        string Title { get; }

        /// <summary>
        /// TestPoint value
        /// </summary>
        double TestPoint { get; set; }

        /// <summary>
        /// Unit of TestPoint value
        /// </summary>
        [CanBeNull]
        string TestPointUnit { get; }

        /// <summary>
        /// Style of cursor
        /// </summary>
        [NotNull]
        LineStyle Style { get; }

        /// <summary>
        /// Is style changeable
        /// </summary>
        bool IsStyleChangeable { get; }

        /// <summary>
        /// Context menu
        /// </summary>
        [CanBeNull]
        ContextMenu ContextMenu { get; }

        /// <summary>
        /// Cell in TestPoint column
        /// </summary>
        [NotNull]
        ICursorGridCell TestPointCell { get; }

        /// <summary>
        /// Cursor cells
        /// </summary>
        [NotNull]
        [ItemNotNull]
        ICursorGridCell[] Cells { get; }

        /// <summary>
        /// Builds Cells from the given data columns. Call it before reading Cells, and again
        /// whenever the column set changes, so Cells stays one per column.
        /// </summary>
        void PrepareCells([NotNull, ItemNotNull] IEnumerable<IColumn> columns);
    }
}
