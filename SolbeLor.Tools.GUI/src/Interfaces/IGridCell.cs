using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Interfaces
{
    /// <summary>
    ///     A cell of a value grid: a number with unit and display resolution, optionally editable.
    /// </summary>
    public interface IGridCell : INotifyPropertyChanged
    {
        /// <summary>
        ///     The value shown in the cell; null when there is none.
        /// </summary>
        double? Value { get; }

        /// <summary>
        ///     The unit of the value.
        /// </summary>
        string Unit { get; }

        /// <summary>
        ///     The resolution (decimals) of the value.
        /// </summary>
        int? Resolution { get; }

        /// <summary>
        ///     The decimals shown.
        /// </summary>
        int? DisplayResolution { get; }

        /// <summary>
        ///     The most decimals that are ever shown in this cell's column.
        /// </summary>
        int? MaxDisplayResolution { get; }

        /// <summary>
        ///     Whether the user can edit the value.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        ///     Gives the value as displayed text.
        /// </summary>
        Func<string> AsString { get; }

        /// <summary>
        ///     The context menu of the cell, or null.
        /// </summary>
        ContextMenu ContextMenu { get; }

        /// <summary>
        ///     Raised when the user entered a new value.
        /// </summary>
        event EventHandler<EventArgs<double>> ValueChanged;

        /// <summary>
        ///     Takes a value the user entered.
        /// </summary>
        void OnValueChanged(EventArgs<double> args);
    }
}
