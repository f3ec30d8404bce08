/*
 * Declares a grid cell tied to one parent cursor and one parent column, both marked non-null,
 * inheriting IGridCell and IGlobalNotifyPropertyChanged.
 */
using JetBrains.Annotations;
using SolbeLor.Tools.Common.Interfaces;
using SolbeLor.Tools.GUI.Interfaces;

namespace SolbeLor.Tools.CursorGrid.Interfaces
{
    public interface ICursorGridCell : IGridCell, IGlobalNotifyPropertyChanged
    {
        /// <summary>
        /// Parent cursor
        /// </summary>
        [NotNull]
        ICursor Cursor { get; }

        /// <summary>
        /// Parent column
        /// </summary>
        [NotNull]
        IColumn Column { get; }
    }
}
