/*
 * Adapts a SweepSettings object for a settings view. It picks the auto, custom and selected
 * sampling-point settings for the current TestMode, keeps an editable frequency grid in step with
 * the sampling points, and turns validation errors into display text. It also estimates the sweep
 * duration and enables or disables inputs. The constructor subscribes to SweepSettings and runs
 * the first pass in order: select settings, auto-calculate points, build the grid, check errors,
 * apply input flags. After that, changes to TestMode, PdcModeStartPoint or
 * UseCustomizedFrequencyList, grid cell edits, and custom list changes each rerun the part of that
 * pass that depends on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Tools.Common;
using SolbeLor.Tools.GUI.Interfaces;
using SolbeLor.Tools.Common.Helper;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SweepSettings = SpectanoAnalyzerSuite.Common.Settings.SweepSettings;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    /// <summary>
    /// Raises PropertyChanged for its own properties and re-raises the property names of the
    /// selected auto settings, so a view bound to this object also sees those changes.
    /// </summary>
    public class SweepSettingsDataContext : INotifyPropertyChanged
    {
        public ISpectanoApp SpectanoApp { get; }

        public SweepSettings SweepSettings { get; }

        public GeneralSettings GeneralSettings { get; }

        private SamplingPointsSettingsBase _selectedSamplingPointsSettings;

        /// <summary>
        /// Set in the constructor from SamplingPointSettings[TestMode] and later from
        /// SweepSettings.SelectedSamplingPointSettings; UpdateEstimatedSweepTime reads its start
        /// and stop frequencies.
        /// </summary>
        public SamplingPointsSettingsBase SelectedSamplingPointsSettings
        {
            get => _selectedSamplingPointsSettings;
            set
            {
                // Static object.Equals handles null on either side, and assigning an equal value
                // raises no notification.
                if (Equals(_selectedSamplingPointsSettings, value))
                {
                    return;
                }

                _selectedSamplingPointsSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Written only by CheckForCustomFrequenciesErrors, which always clears it when the
        /// customized frequency list is off.
        /// </summary>
        private bool _hasError;
        
        /// <summary>
        /// Gets or sets a value indicating whether this instance has error.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (_hasError == value)
                {
                    return;
                }

                _hasError = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                // Ordinal comparison means only an exact change of text raises a notification.
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                OnPropertyChanged();
            }
        }

        private SamplingPointsSettingsBase _selectedAutoSamplingPointsSettings;

        /// <summary>
        /// The private setter keeps assignment inside SelectAutoSamplingPointsSettings, which moves
        /// the PropertyChanged subscription along with the value.
        /// </summary>
        public SamplingPointsSettingsBase SelectedAutoSamplingPointsSettings
        {
            get => _selectedAutoSamplingPointsSettings;
            private set
            {
                if (Equals(_selectedAutoSamplingPointsSettings, value))
                {
                    return;
                }

                _selectedAutoSamplingPointsSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This flag and the four that follow are written only by ApplyTestModes; each setter
        /// notifies only on a real change.
        /// </summary>
        private bool _isFdsDecadeInputAllowed;

        public bool IsFdsDecadeInputAllowed
        {
            get => _isFdsDecadeInputAllowed;
            set
            {
                if (_isFdsDecadeInputAllowed == value)
                {
                    return;
                }

                _isFdsDecadeInputAllowed = value;
                OnPropertyChanged();
            }
        }

        private bool _isPdcDecadeInputAllowed;

        public bool IsPdcDecadeInputAllowed
        {
            get => _isPdcDecadeInputAllowed;
            set
            {
                if (_isPdcDecadeInputAllowed == value)
                {
                    return;
                }

                _isPdcDecadeInputAllowed = value;
                OnPropertyChanged();
            }
        }

        private bool _isStartFrequencyInputAllowed;

        public bool IsStartFrequencyInputAllowed
        {
            get => _isStartFrequencyInputAllowed;
            set
            {
                if (_isStartFrequencyInputAllowed == value)
                {
                    return;
                }

                _isStartFrequencyInputAllowed = value;
                OnPropertyChanged();
            }
        }

        private bool _isStopFrequencyInputAllowed;

        public bool IsStopFrequencyInputAllowed
        {
            get => _isStopFrequencyInputAllowed;
            set
            {
                if (_isStopFrequencyInputAllowed == value)
                {
                    return;
                }

                _isStopFrequencyInputAllowed = value;
                OnPropertyChanged();
            }
        }

        private bool _isRestoreSamplingPointsAllowed;

        public bool IsRestoreSamplingPointsAllowed
        {
            get => _isRestoreSamplingPointsAllowed;
            set
            {
                if (_isRestoreSamplingPointsAllowed == value)
                {
                    return;
                }

                _isRestoreSamplingPointsAllowed = value;
                OnPropertyChanged();
            }
        }

        private SamplingPointsSettingsBase _selectedCustomSamplingPointsSettings;

        /// <summary>
        /// Assigned only by SelectCustomSamplingPointsSettings, which moves the CollectionChanged
        /// subscription from the old list to the new one.
        /// </summary>
        public SamplingPointsSettingsBase SelectedCustomSamplingPointsSettings
        {
            get => _selectedCustomSamplingPointsSettings;
            private set
            {
                if (Equals(_selectedCustomSamplingPointsSettings, value))
                {
                    return;
                }

                _selectedCustomSamplingPointsSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the custom frequency grid.
        /// </summary>
        public FrequencyGrid CustomFrequencyGrid { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name; the auto-settings handler passes
        /// an explicit name instead so forwarded names keep their original text.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, propertyName);
        }

        /// <summary>
        /// Selects the sampling points settings set the default settings (SelectedSamplingPointsSettings).
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SelectSamplingPointsSettings(TestMode mode)
        {
            // The custom and auto settings are switched first so their event subscriptions follow
            // the new mode before the selected settings change.
            SelectCustomSamplingPointsSettings(mode);
            SelectAutoSamplingPointsSettings(mode);
            SelectedSamplingPointsSettings = SweepSettings.SelectedSamplingPointSettings;
        }

        /// <summary>
        /// Selects the custom sampling points settings.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SelectCustomSamplingPointsSettings(TestMode mode)
        {
            // Detaching first stops edits to another mode's list from reaching this object. If the
            // same mode is selected again, the setter skips the assignment but the detach and
            // reattach still run, so the handler is attached exactly once.
            if (SelectedCustomSamplingPointsSettings != null)
            {
                SelectedCustomSamplingPointsSettings.SamplingPoints.CollectionChanged -=
                    SelectedCustomSamplingPoints_CollectionChanged;

            }
            SelectedCustomSamplingPointsSettings = SweepSettings.CustomSamplingPointSettings[mode];
            if (SelectedCustomSamplingPointsSettings != null)
            {

                SelectedCustomSamplingPointsSettings.SamplingPoints.CollectionChanged +=
                    SelectedCustomSamplingPoints_CollectionChanged;
                // The grid's upper bound comes from MaximumStartFrequency and its lower bound from
                // MinimumStopFrequency, because the start frequency is the highest sampling point
                // (see RecalculateCustomSweepSettings).
                CustomFrequencyGrid.MaximumFrequency = SelectedCustomSamplingPointsSettings.MaximumStartFrequency;
                CustomFrequencyGrid.MinimumFrequency = SelectedCustomSamplingPointsSettings.MinimumStopFrequency;
            }
            else
            {
                // With no custom settings for this mode, the grid bounds are opened to the full
                // double range; double.MinValue is the most negative double.
                CustomFrequencyGrid.MaximumFrequency = double.MaxValue;
                CustomFrequencyGrid.MinimumFrequency = double.MinValue;
            }
        }

        /// <summary>
        /// Selects the automatic sampling points settings.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SelectAutoSamplingPointsSettings(TestMode mode)
        {
            // Same detach, swap and attach pattern as the custom settings, here on
            // PropertyChanged.
            if (SelectedAutoSamplingPointsSettings != null)
            {
                SelectedAutoSamplingPointsSettings.PropertyChanged -=
                    SelectedAutoSamplingPointsSettings_PropertyChanged;
            }
            SelectedAutoSamplingPointsSettings = SweepSettings.AutoSamplingPointSettings[mode];
            if (SelectedAutoSamplingPointsSettings != null)
            {
                SelectedAutoSamplingPointsSettings.PropertyChanged +=
                    SelectedAutoSamplingPointsSettings_PropertyChanged;
            }
        }

        /// <summary>
        /// The order of steps matters. SweepSettings must be assigned before the Select methods
        /// index into it. CustomFrequencyGrid must exist before SelectCustomSamplingPointsSettings
        /// writes its bounds. SelectedSamplingPointsSettings must be set before
        /// AutoCalculateSamplingPointsList, because that method ends in UpdateEstimatedSweepTime,
        /// which dereferences it.
        /// </summary>
        public SweepSettingsDataContext(ISpectanoApp spectanoApp, SweepSettings sweepSettings)
        {
            SpectanoApp = spectanoApp;
            CustomFrequencyGrid = new FrequencyGrid(SpectanoApp);
            SweepSettings = sweepSettings;
            // From here on, TestMode, PdcModeStartPoint and UseCustomizedFrequencyList changes are
            // routed to SweepSettings_PropertyChanged.
            SweepSettings.PropertyChanged += SweepSettings_PropertyChanged;
            GeneralSettings = SpectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true).GeneralSettings;
            SelectAutoSamplingPointsSettings(sweepSettings.TestMode);
            SelectCustomSamplingPointsSettings(sweepSettings.TestMode);
            SelectedSamplingPointsSettings = SweepSettings.SamplingPointSettings[SweepSettings.TestMode];
            // Also writes the first TotalSweepTimeFormatted through its finally block.
            AutoCalculateSamplingPointsList();
            RebuildCustomFrequencyRanges();
            CheckForCustomFrequenciesErrors();
            ApplyTestModes();
        }

        /// <summary>
        /// Determines whether the specified cell has a value.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>
        ///   <c>true</c> if the specified cell has a value; otherwise, <c>false</c>.
        /// </returns>
        private static bool HasValue(IGridCell cell)
        {
            // A null cell or a cell whose nullable Value is empty counts as having no value.
            if (!(cell?.Value.HasValue ?? false))
            {
                return false;
            }

            // Equals is used rather than ==, because NaN == NaN is false while Double.Equals
            // treats two NaNs as equal, so a NaN cell is also treated as empty.
            if (cell.Value.Equals(double.NaN))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified cell has no value.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>
        ///   <c>true</c> if the specified cell has no value; otherwise, <c>false</c>.
        /// </returns>
        private static bool HasNoValue(IGridCell cell)
        {
            return !HasValue(cell);
        }

        private string _errorText = string.Empty;

        /// <summary>
        /// Formats the specified time span.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <returns>Returns a formatted time span string.</returns>
        private static string Format(TimeSpan timeSpan)
        {
            // Uses the components of the span, not its totals. For example, 1 day, 2 hours, 0
            // minutes and 5 seconds gives "1 Days 2 Hours 5 Seconds" with the localized labels;
            // milliseconds are dropped.
            var days = timeSpan.Days;
            var hours = timeSpan.Hours;
            var minutes = timeSpan.Minutes;
            var seconds = timeSpan.Seconds;

            var result = string.Empty;

            if (days > 0)
            {
                result += $"{days} {ControlLabels.Days} ";
            }

            if (hours > 0)
            {
                result += $"{hours} {ControlLabels.Hours} ";
            }

            if (minutes > 0)
            {
                result += $"{minutes} {ControlLabels.Minutes} ";
            }

            if (seconds > 0)
            {
                result += $"{seconds} {ControlLabels.Seconds}";
            }

            // A zero span, a span shorter than one second, or a negative span (all components at
            // or below zero) formats as the Undefined label.
            if (string.IsNullOrEmpty(result))
            {
                result = ControlLabels.Undefined;
            }

            return result;
        }

        /// <summary>
        /// Updates the frequency points.
        /// </summary>
        /// <param name="row">The row.</param>
        private void UpdateFrequencyPoints(FrequencyGridRow row)
        {
            // An emptied cell removes the sampling point shown in that row instead of storing a
            // blank.
            var hasValue = HasValue(row.FrequencyCell);
            if (!hasValue)
            {
                RemoveSamplingPointAt(row.RowIndex);
                return;
            }
            var currentFrequency = row.FrequencyCell.Value;
            UpdateFrequencyPoint(currentFrequency, row.RowIndex);
        }

        /// <summary>
        /// Removes the sampling point at.
        /// </summary>
        /// <param name="index">The index.</param>
        private void RemoveSamplingPointAt(int index)
        {
            if (index < SweepSettings.SamplingPoints.Count)
            {
                // Row indexes map to the points sorted from highest to lowest. For example, with
                // points {10, 100, 1} the order is [100, 10, 1], so index 1 removes 10. An index
                // at or past Count removes nothing.
                var removePoint = SweepSettings.SamplingPoints.OrderByDescending(l => l).ToList()[index];
                if (SweepSettings.SamplingPoints.Contains(removePoint))
                {
                    SweepSettings.SamplingPoints.Remove(removePoint);
                }
            }
        }

        /// <summary>
        /// Updates the frequency point.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <param name="rowIndex">Index of the row.</param>
        private void UpdateFrequencyPoint(double? frequency, int rowIndex)
        {
            // A null frequency leaves the list unchanged.
            if (frequency == null)
            {
                return;
            }

            // First drops the value the row used to show, then drops any equal value already
            // present, so the new frequency is never duplicated. For example, with [100, 10, 1]
            // and row 2 edited to 10: removing 1 gives [100, 10], removing 10 gives [100], and
            // adding 10 gives [100, 10], so the list merges into one fewer point.
            RemoveSamplingPointAt(rowIndex);
            if (SweepSettings.SamplingPoints.Contains(frequency.Value))
            {
                SweepSettings.SamplingPoints.Remove(frequency.Value);
            }
            SweepSettings.SamplingPoints.Add(frequency.Value);
        }

        /// <summary>
        /// Applies the listener.
        /// </summary>
        /// <param name="gridRow">The grid row.</param>
        private void ApplyListener(FrequencyGridRow gridRow)
        {
            // The lambda captures the row so the handler knows its RowIndex; because it is
            // anonymous, it cannot be detached on its own.
            gridRow.FrequencyCell.ValueChanged += (s, e) => { UpdateFrequencyPoints(gridRow); };
        }

        /// <summary>
        /// Rebuilds the custom frequency ranges.
        /// </summary>
        private void RebuildCustomFrequencyRanges()
        {
            // Rows are re-initialized first, and only then does each current row get its cell
            // listener; ToList takes a snapshot of the rows to iterate.
            CustomFrequencyGrid.InitializeRows(true);
            CustomFrequencyGrid.Rows.ToList().ForEach(ApplyListener);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the SelectedAutoSamplingPointsSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SelectedAutoSamplingPointsSettings_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            // The four cases fall through to one recalculation, so a change to the start or stop
            // frequency or to either points-per-decade value regenerates the auto point list and
            // the sweep time.
            switch (e.PropertyName)
            {
                case nameof(SamplingPointsSettingsBase.StartFrequency):
                    
                case nameof(SamplingPointsSettingsBase.StopFrequency):
                
                case nameof(SamplingPointsSettingsBase.PdcPointsPerDecade):
                
                case nameof(SamplingPointsSettingsBase.FdsPointsPerDecade):
                    AutoCalculateSamplingPointsList();
                    break;
            }

            // Every property name, including ones that trigger no recalculation, is re-raised on
            // this object.
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the SweepSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SweepSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A mode change needs the full pass: reselect settings, regenerate the auto points for
            // the new mode, rebuild the grid for the new custom list, recheck errors, recompute
            // time and reapply input flags.
            if (e.PropertyName == nameof(SweepSettings.TestMode))
            {
                SelectSamplingPointsSettings(SweepSettings.TestMode);
                // This calls the auto settings directly instead of the wrapper, so the time update
                // is done explicitly two lines below.
                SelectedAutoSamplingPointsSettings.AutoCalculateSamplingPointsList(
                    SweepSettings.PdcModeStartPoint);
                RebuildCustomFrequencyRanges();
                CheckForCustomFrequenciesErrors();
                UpdateEstimatedSweepTime();
                ApplyTestModes();
                return;
            }
            
            // The PDC start point affects only the auto point list, the error state and the time,
            // so the grid and input flags are left as they are.
            if (e.PropertyName == nameof(SweepSettings.PdcModeStartPoint))
            {
                SelectedAutoSamplingPointsSettings.AutoCalculateSamplingPointsList(
                    SweepSettings.PdcModeStartPoint);
                CheckForCustomFrequenciesErrors();
                UpdateEstimatedSweepTime();
                return;
            }

            // Switching between auto and custom lists changes which settings drive the time
            // estimate and which inputs are enabled.
            if (e.PropertyName == nameof(SweepSettings.UseCustomizedFrequencyList))
            {
                SelectedSamplingPointsSettings = SweepSettings.SelectedSamplingPointSettings;
                RebuildCustomFrequencyRanges();
                CheckForCustomFrequenciesErrors();
                UpdateEstimatedSweepTime();
                ApplyTestModes();
            }
        }

        /// <summary>
        /// Automatics the calculate sampling points list.
        /// </summary>
        private void AutoCalculateSamplingPointsList()
        {
            // The finally block refreshes the sweep time even when calculation throws; the
            // exception still propagates to the caller.
            try
            {
                SelectedAutoSamplingPointsSettings.AutoCalculateSamplingPointsList(SweepSettings.PdcModeStartPoint);
            }
            finally
            {
                UpdateEstimatedSweepTime();
            }
        }

        /// <summary>
        /// Updates the estimated sweep time.
        /// </summary>
        private void UpdateEstimatedSweepTime()
        {
            // The estimate stays zero (shown as Undefined) unless the settings have no errors and
            // both the start and stop frequency are set.
            var totalTimeSpan = TimeSpan.Zero;

            if (!SweepSettings.HasErrors)
            {
                if (SelectedSamplingPointsSettings.StopFrequency.HasValue)
                {
                    if (SelectedSamplingPointsSettings.StartFrequency.HasValue)
                    {
                        var measuerment = SweepSettings.Convert(0d, false, false);
                        try
                        {
                            // Any exception while building or timing the measurement also falls
                            // back to zero instead of propagating.
                            totalTimeSpan = MeasurementTimes.GetTotalTime(measuerment.MeasurementSetup, i => i.ID == "Depolarization");
                        }
                        catch
                        {
                            totalTimeSpan = TimeSpan.Zero;
                        }
                    }
                }
            }

            // The rounded span is formatted and stored on SweepSettings, not on this object.
            var roundedTimeSpan = TimeCalculation.Round(totalTimeSpan);
            SweepSettings.TotalSweepTimeFormatted = Format(roundedTimeSpan);
        }

        /// <summary>
        /// Recalculates the custom sweep settings.
        /// </summary>
        private void RecalculateCustomSweepSettings()
        {
            // Start is the largest point and Stop the smallest. For example, {1000, 10, 0.1} gives
            // Start 1000 and Stop 0.1; {50} gives Start 50 and Stop null, since a single distinct
            // value has no range.
            if (SelectedCustomSamplingPointsSettings.SamplingPoints.Any())
            {
                var maximum = SelectedCustomSamplingPointsSettings.SamplingPoints.Max();
                var minimum = SelectedCustomSamplingPointsSettings.SamplingPoints.Min();

                SelectedCustomSamplingPointsSettings.StartFrequency = maximum;

                if (minimum.Equals(maximum))
                {
                    SelectedCustomSamplingPointsSettings.StopFrequency = null;
                }
                else
                {
                    SelectedCustomSamplingPointsSettings.StopFrequency = minimum;
                }
            }
            else
            {
                // An empty list clears both bounds.
                SelectedCustomSamplingPointsSettings.StartFrequency = null;
                SelectedCustomSamplingPointsSettings.StopFrequency = null;
            }

            // Validation runs against the StartFrequency just computed, using a context built on
            // the custom settings.
            SamplingPointsSettingsBase.ValidatePdcSwitchFrequency(
                SelectedCustomSamplingPointsSettings.StartFrequency,
                new System.ComponentModel.DataAnnotations.ValidationContext(
                    SelectedCustomSamplingPointsSettings));
        }
        
        /// <summary>
        /// Handles the CollectionChanged event of the SelectedCustomSamplingPointsSettingsSamplingPoints control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void SelectedCustomSamplingPoints_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // The bounds are recalculated before the error check so the check sees the new start
            // and stop values.
            RecalculateCustomSweepSettings();
            CheckForCustomFrequenciesErrors();
            // Only Add and Remove rebuild the grid; Replace, Move and Reset still update bounds,
            // errors and time but keep the current rows.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                RebuildCustomFrequencyRanges();
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                RebuildCustomFrequencyRanges();
            }

            // Runs last because the time estimate depends on the bounds set above.
            UpdateEstimatedSweepTime();
        }

        /// <summary>
        /// Checks for custom frequencies errors.
        /// </summary>
        private void CheckForCustomFrequenciesErrors()
        {
            // Error text applies only to the customized list; in auto mode the error state is
            // always cleared.
            if (!SweepSettings.UseCustomizedFrequencyList)
            {
                HasError = false;
                ErrorText = string.Empty;
                return;
            }

            // HasError follows the settings' overall error state. If errors exist only on other
            // properties, HasError is true but ErrorText stays empty.
            HasError = SelectedCustomSamplingPointsSettings.HasErrors;
            ErrorText = string.Empty;
            var errorText = new StringBuilder();
            if (HasError)
            {
                var startFrequencyErrors = SelectedCustomSamplingPointsSettings
                    .GetErrors(nameof(SamplingPointsSettingsBase.StartFrequency))
                    .Cast<string>().ToList();
                var stopFrequencyErrors = SelectedCustomSamplingPointsSettings
                    .GetErrors(nameof(SamplingPointsSettingsBase.StopFrequency))
                    .Cast<string>().ToList();

                // The message starts with an intro line, then a blank line, a "Start frequency:"
                // header and its errors, then a blank line, a "Stop frequency:" header and its
                // errors, with each section present only if it has errors.
                if (startFrequencyErrors.Any() || stopFrequencyErrors.Any())
                {
                    errorText.AppendLine(ControlLabels.ValidationInformationShortIntro);
                }

                var errorLines = new List<string>();

                if (startFrequencyErrors.Any())
                {
                    errorText.AppendLine(string.Empty);
                    errorLines.Add($"{ControlLabels.StartFrequency}:");
                    errorLines.AddRange(startFrequencyErrors);
                    errorLines.ForEach(t => { errorText.AppendLine(t); });
                }

                if (stopFrequencyErrors.Any())
                {
                    errorText.AppendLine(string.Empty);
                    // Clearing is needed because the list still holds the start-frequency lines;
                    // without it, they would be written into the text a second time.
                    errorLines.Clear();
                    errorLines.Add($"{ControlLabels.StopFrequency}:");
                    errorLines.AddRange(stopFrequencyErrors);
                    errorLines.ForEach(t => { errorText.AppendLine(t); });

                    ErrorText += string.Join(Environment.NewLine, errorLines);
                }
                // This assignment replaces whatever ErrorText held before, so the builder's
                // content is the final message.
                ErrorText = errorText.ToString();

            }

        }

        /// <summary>
        /// Applies the test mode settings
        /// </summary>
        private void ApplyTestModes()
        {
            // Combined enables both decade inputs, and PdcOnly and FdsOnly each enable their own. A
            // custom frequency list disables every automatic input.
            IsPdcDecadeInputAllowed = ((SweepSettings.TestMode == TestMode.Combined || SweepSettings.TestMode == TestMode.PdcOnly) && !SweepSettings.UseCustomizedFrequencyList);
            IsFdsDecadeInputAllowed = ((SweepSettings.TestMode == TestMode.Combined || SweepSettings.TestMode == TestMode.FdsOnly) && !SweepSettings.UseCustomizedFrequencyList);
            // Start, stop and restore inputs depend only on whether the customized list is used,
            // not on the test mode.
            IsStartFrequencyInputAllowed = !SweepSettings.UseCustomizedFrequencyList;
            IsStopFrequencyInputAllowed = !SweepSettings.UseCustomizedFrequencyList;
            IsRestoreSamplingPointsAllowed = !SweepSettings.UseCustomizedFrequencyList;
        }
    }
}
