/*
 * An in-place numeric editor for one IGridCell. A left-button release on an editable cell, or
 * setting IsInEditMode to true while the editor lacks focus, starts an edit. Starting an edit
 * loads the cell value into UpDownEdit, focuses and selects it, and records its text. Return or
 * Tab commits the edit, and Escape cancels it. Losing focus also ends the edit and commits only
 * when the editor holds a value. A commit calls the cell's OnValueChanged only if the text differs
 * from the recorded text. Every end of edit raises EditEnded with the key that ended it, or null
 * when focus loss ended it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeLor.Tools.GUI.Interfaces;

namespace SolbeLor.Tools.GUI.Controls.Grid;

[ExcludeFromCodeCoverage]
public partial class GridCellControl
{
    public IGridCell? Cell
    {
        get => (IGridCell?)GetValue(CellProperty);
        set => SetValue(CellProperty, value);
    }

    public static readonly DependencyProperty CellProperty = DependencyProperty.Register(nameof(Cell), typeof(IGridCell), typeof(GridCellControl));

    public bool IsRowEnabled
    {
        get => (bool)GetValue(IsRowEnabledProperty);
        set => SetValue(IsRowEnabledProperty, value);
    }

    public static readonly DependencyProperty IsRowEnabledProperty = DependencyProperty.Register(nameof(IsRowEnabled), typeof(bool), typeof(GridCellControl), new PropertyMetadata(true));

    public bool IsInEditMode
    {
        get => (bool)GetValue(IsInEditModeProperty);
        set => SetValue(IsInEditModeProperty, value);
    }

    public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(nameof(IsInEditMode), typeof(bool), typeof(GridCellControl), new PropertyMetadata(false, IsInEditModeChanged));

    public event EventHandler<EventArgs<Key?>>? EditEnded;

    private string cellTextAtStart = string.Empty;

    public GridCellControl()
    {
        InitializeComponent();
    }

    private static void IsInEditModeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        // The HasFocus check keeps a change of IsInEditMode from restarting an edit whose editor
        // is already focused.
        if (dependencyObject is GridCellControl gridCell && gridCell.IsInEditMode && !gridCell.UpDownEdit.HasFocus)
        {
            gridCell.StartEdit();
        }
    }

    private void Control_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Clicks on a null or read-only cell, or during an edit, are ignored.
        if (Cell is not { IsEditable: true } || IsInEditMode)
        {
            return;
        }

        StartEdit();
    }

    private void UpDownEdit_OnLostFocus(object sender, RoutedEventArgs e)
    {
        // Focus can move among the editor's inner parts, so the edit ends only when focus has
        // really left UpDownEdit.
        if (!IsInEditMode || UpDownEdit.HasFocus)
        {
            return;
        }

        EndEdit();
    }

    private void UpDownEdit_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is not Key.Return and not Key.Return and not Key.Tab and not Key.Escape)
        {
            return;
        }

        // Marking the ending keys handled during an edit stops them from acting on the parent on
        // key down. The edit itself ends on key up.
        e.Handled = IsInEditMode;
    }

    private void UpDownEdit_OnKeyUp(object sender, KeyEventArgs e)
    {
        if (!IsInEditMode)
        {
            return;
        }

        if (e.Key is Key.Return or Key.Return or Key.Tab)
        {
            EndEdit(true, e);
        }

        if (e.Key == Key.Escape)
        {
            EndEdit(false, e);
        }
    }

    private void StartEdit()
    {
        UpDownEdit.Value = Cell?.Value;
        IsInEditMode = true;
        UpDownEdit.Focus();
        UpDownEdit.SelectAll();
        // A second Focus is queued at ContextIdle priority, so it runs after pending
        // higher-priority dispatcher work.
        UpDownEdit.Dispatcher.InvokeAsync(() => UpDownEdit.Focus(), System.Windows.Threading.DispatcherPriority.ContextIdle);
        // This snapshot is taken after the value is loaded. EndEdit compares against it to skip
        // notifying when the text is unchanged.
        cellTextAtStart = UpDownEdit.Text;
    }

    private void EndEdit(bool? updateValue = null, KeyEventArgs? keyEvent = null)
    {
        // IsInEditMode is cleared first, so the lost-focus handler triggered by clearing focus
        // returns early and does not end the edit twice.
        IsInEditMode = false;
        Keyboard.ClearFocus();
        Window.GetWindow(this)?.Focus();
        // true commits and false cancels. null, which comes from losing focus, commits only when
        // the editor holds a number.
        if (updateValue is true || (updateValue is null && UpDownEdit.Value != null))
        {
            if (string.Compare(cellTextAtStart, UpDownEdit.Text, StringComparison.Ordinal) != 0)
            {
                // A null Value becomes 0, which can happen only on an explicit commit.
                Cell?.OnValueChanged(new EventArgs<double>(UpDownEdit.Value ?? 0));
            }
        }

        // Listeners receive the ending key, either Return, Tab or Escape, or null when the edit
        // ended through loss of focus.
        EditEnded.Raise(this, keyEvent?.Key);
        if (keyEvent is not null)
        {
            // Marking the key handled keeps the Return, Tab or Escape key-up from reaching other
            // controls after the edit closes.
            keyEvent.Handled = true;
        }
    }
}
