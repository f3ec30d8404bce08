using JetBrains.Annotations;
using SolbeLor.Tools.Common.Interfaces;

namespace SolbeLor.Tools.CursorGrid.Interfaces
{
    /// <summary>
    /// Describes column model
    /// </summary>
    public interface IColumn : IGlobalNotifyPropertyChanged
    {
        /// <summary>
        /// Index of column
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Title of column
        /// </summary>
        [NotNull]
        string Title { get; }

        /// <summary>
        /// Is column categorized as editable
        /// </summary>
        bool IsEditable { get; }
    }
}
