/*
 * A bindable grid cell holding one nullable number with optional lower and upper bounds. Each
 * setter returns early when the value is unchanged; otherwise it stores the value and raises
 * notification through both the priority event and PropertyChanged. The setters for the value, the
 * bounds, zero handling and CorrectRange all pass through UpdateValue. UpdateValue maps zero to
 * null when requested, clamps to the exceeded bound when CorrectRange is set, and recomputes
 * ValueExceedsRange. The remaining properties are plain notifying state for the view.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Interfaces;
using SolbeLor.Tools.GUI.Interfaces;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class FrequencyGridCell : IGridCell, IGlobalNotifyPropertyChanged, IBalloonTipHost
    {
        private double? cellValue;
        private bool interpretZeroAsNull;
        private double? maximumValue;
        private double? minimumValue;
        private bool correctRange;

        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This event occurs, when the value is changed by <see cref="OnValueChanged"/>.
        /// </summary>
        public event EventHandler<EventArgs<double>> ValueChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The priority event is raised first and its return value is handed to the
            // PropertyChanged raise. The constructor creates the priority event before any setter
            // can run.
            PropertyChanged?.Raise(this, PropertyChangedWithPriority.Raise(this, propertyName));
        }

        public FrequencyGridCell(FrequencyGridRow row)
        {
            Row = row;
            PropertyChangedWithPriority =
                new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority));
        }

        /// <summary>
        /// Get the row where the cell is included.
        /// </summary>
        public FrequencyGridRow Row { get; }

        /// <summary>
        /// Interprets value zero as null.
        /// </summary>
        public bool InterpretZeroAsNull
        {
            get => interpretZeroAsNull;
            set
            {
                if (interpretZeroAsNull == value)
                {
                    return;
                }

                interpretZeroAsNull = value;
                OnPropertyChanged();

                // Re-running the update turns an already stored zero into null as soon as zero
                // handling is switched on.
                UpdateValue(Value);
            }
        }

        /// <summary>
        /// Get or set the current value.
        /// </summary>
        public double? Value
        {
            get => cellValue;
            set
            {
                // This equality check ends the recursion with UpdateValue, which assigns Value
                // again. Example: with MaximumValue 3 and CorrectRange on, setting 5 stores 5.
                // UpdateValue(5) then sets Value to 3, and the nested UpdateValue(3) hits this
                // check. The final state is Value 3 with ValueExceedsRange true, and Value is
                // notified twice.
                if (Nullable.Equals(Value, value))
                {
                    return;
                }

                // For a null value Equals(0.0) is false, so only an actual zero becomes null.
                if (value.Equals(0.0) && InterpretZeroAsNull)
                {
                    cellValue = null;
                }
                else
                {
                    cellValue = value;
                }

                UpdateValue(cellValue);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get the maximum value.
        /// </summary>
        public double? MaximumValue
        {
            get => maximumValue;
            set
            {
                if (Nullable.Equals(maximumValue, value))
                {
                    return;
                }

                maximumValue = value;
                OnPropertyChanged();

                // Changing a bound revalidates the current value; with CorrectRange on, a
                // tightened bound moves the value onto it.
                UpdateValue(Value);
            }
        }

        /// <summary>
        /// Get the minimum value.
        /// </summary>
        public double? MinimumValue
        {
            get => minimumValue;
            set
            {
                if (Nullable.Equals(minimumValue, value))
                {
                    return;
                }

                minimumValue = value;
                OnPropertyChanged();

                UpdateValue(Value);
            }
        }

        /// <summary>
        /// This flag reflects the input last given to UpdateValue before clamping, so it stays true
        /// after a value has been corrected.
        /// </summary>
        bool valueExceedsRange;

        /// <summary>
        /// Gets a value indicating whether the value exceeds the range.
        /// </summary>
        public bool ValueExceedsRange
        {
            get => valueExceedsRange;
            set
            {
                if (valueExceedsRange == value)
                {
                    return;
                }

                valueExceedsRange = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true, when the value should be corrected, when it exceeds the range.
        /// </summary>
        public bool CorrectRange
        {
            get => correctRange;
            set
            {
                if (correctRange == value)
                {
                    return;
                }

                correctRange = value;
                OnPropertyChanged();

                // Turning correction on immediately clamps a value that is currently out of range.
                UpdateValue(Value);
            }
        }


        bool isInEditMode;

        /// <summary>
        /// Get or set a value indicating whether the cell is in edit mode.
        /// </summary>
        public bool IsInEditMode
        {
            get => isInEditMode;
            set
            {
                if (isInEditMode == value)
                {
                    return;
                }

                isInEditMode = value;
                OnPropertyChanged();
            }
        }

        string unit = string.Empty;

        /// <summary>
        /// Get or set the unit of the cell.
        /// </summary>
        public string Unit
        {
            get => unit;
            set
            {
                if (string.Equals(unit, value, StringComparison.Ordinal))
                {
                    return;
                }

                unit = value;
                OnPropertyChanged();
            }
        }

        int? resolution;

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        public int? Resolution
        {
            get => resolution;
            set
            {
                if (resolution == value)
                {
                    return;
                }

                resolution = value;
                OnPropertyChanged();
            }
        }

        int? displayResolution = 3;

        /// <summary>
        /// Gets or sets the display resolution.
        /// </summary>
        public int? DisplayResolution
        {
            get => displayResolution;
            set
            {
                if (displayResolution == value)
                {
                    return;
                }

                displayResolution = value;
                OnPropertyChanged();
            }
        }

        int? maxDisplayResolution;

        /// <summary>
        /// Gets or sets the maximum display resolution.
        /// </summary>
        public int? MaxDisplayResolution
        {
            get => maxDisplayResolution;
            set
            {
                if (maxDisplayResolution == value)
                {
                    return;
                }

                maxDisplayResolution = value;
                OnPropertyChanged();
            }
        }

        bool isEditable = true;

        /// <summary>
        /// Get or set a value, indicating whether this cell is editable.
        /// </summary>
        public bool IsEditable
        {
            get => isEditable;
            set
            {
                if (isEditable == value)
                {
                    return;
                }

                isEditable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This cell never offers a context menu.
        /// </summary>
        public ContextMenu ContextMenu => null;

        private Func<string> asString;

        public Func<string> AsString
        {
            get => asString;
            private set
            {
                if (Equals(asString, value))
                {
                    return;
                }

                asString = value;
                OnPropertyChanged();
            }
        }

        private bool showBalloonTip;

        public bool ShowBalloonTip
        {
            get => showBalloonTip;
            set
            {
                if (showBalloonTip == value)
                {
                    return;
                }

                showBalloonTip = value;
                OnPropertyChanged();
            }
        }

        private object balloonTipContent;

        public object BalloonTipContent
        {
            get => balloonTipContent;
            set
            {
                if (Equals(balloonTipContent, value))
                {
                    return;
                }

                balloonTipContent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Used to handle the <see cref="ValueChanged"/> event.
        /// </summary>
        /// <param name="args">Contains the new position.</param>
        public void OnValueChanged(EventArgs<double> args)
        {
            // An empty cell never equals a double, so any incoming value is applied. Listeners
            // receive the arguments as given, which can differ from the stored Value after zero
            // mapping or clamping.
            if (Value != args.Value)
            {
                UpdateValue(new double?(args.Value));
                ValueChanged?.Invoke(this, args);
            }
        }


        private bool ExceedsRange(double? value)
        {
            // A value counts as out of range if it is below the minimum or above the maximum.
            return ExceedsMinimumRange(value) || ExceedsMaximumRange(value);
        }

        private bool ExceedsMaximumRange(double? value)
        {
            // Lifted comparisons involving null are false, so a null value or a null bound never
            // exceeds.
            return value > MaximumValue && MaximumValue != null;
        }

        private bool ExceedsMinimumRange(double? value)
        {
            return value < MinimumValue && MinimumValue != null;
        }

        /// <summary>
        /// The maximum is checked before the minimum. Each branch assigns through the Value setter,
        /// which stores the result and notifies only if it differs from the current value.
        /// </summary>
        private void UpdateValue(double? value)
        {
            if (value.Equals(0.0) && InterpretZeroAsNull)
            {
                value = null;
            }

            if (ExceedsMaximumRange(value) && CorrectRange)
            {
                Value = MaximumValue;
            }
            else if (ExceedsMinimumRange(value) && CorrectRange)
            {
                Value = MinimumValue;
            }
            else
            {
                Value = value;
            }

            // The flag is computed from the input before clamping, after zero mapping.
            ValueExceedsRange = ExceedsRange(value);
        }
    }
}
