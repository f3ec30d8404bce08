/*
 * Drives the pre-measurement dialog and the main window's status bar from the events of the
 * execution manager's current-and-delay checker and quality checker. Once the global data manager
 * reports ready, it fetches the traces and execution managers and subscribes its handlers, waiting
 * for the execution manager's Initialized event if needed. Each checker's Started handler builds a
 * fresh PreMeasurementControl and dialog and shows it modally. The Status, Check, Progress and
 * Results handlers then update that same control, so they rely on Started having run first. When
 * the modal call returns, a status field set by the success or failure events decides whether the
 * skip command, the abort command or neither is executed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events;
using SolbeLor.Tools.Common;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Units;
using SolbeLor.Tools.GUI.Windows;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.GuiComponents.Controls;
using SpectanoAnalyzerSuite.GuiComponents.Windows;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Manager
{
  public class PreMeasurementsManager : SolbeLor.Tools.Common.DataManagement.DataManagerBase<GlobalDataManager>
  {
    /// <summary>
    /// Kept as a field so the subscription to the app's ready event has a handler instance that
    /// lives as long as this manager.
    /// </summary>
    private readonly GlobalEventHandler globalDataManagerReadyHandler;
    private readonly SpectanoMainWindowManager mainWindowManager;
    /// <summary>
    /// Dialog and control are replaced by each Started handler; all later UI updates and
    /// ClosePreMeasurementDialog act on the most recently created pair.
    /// </summary>
    private DialogWindow preMeasurementDialog;
    private PreMeasurementControl preMeasurementControl;
    /// <summary>
    /// Overall number of quality-check steps, read when the quality checker starts; null if any
    /// link of the lookup chain was null, in which case the status bar progress is hidden instead
    /// of shown.
    /// </summary>
    private int? totalSteps;

    private ExecutionManager executionManager;

    private ExecutionManager ExecutionManager
    {
      get { return executionManager; }
      set
      {
        // Skips the assignment and the change notification when the same instance is set again.
        if (Equals(executionManager, value))
        {
          return;
        }

        executionManager = value;
        OnPropertyChanged(nameof(ExecutionManager));
      }
    }

    /// <summary>
    /// Set to Warning when a checker starts and overwritten by the outcome events; read after the
    /// modal dialog returns to override the user's dialog result.
    /// </summary>
    private PreMeasurementStatus currentAndDelayCheckStatus;
    private PreMeasurementStatus qualityCheckStatus;

    private TracesManager tracesManager;

    private TracesManager TracesManager
    {
      get { return tracesManager; }
      set
      {
        if (Equals(tracesManager, value))
        {
          return;
        }

        tracesManager = value;
        OnPropertyChanged(nameof(TracesManager));
      }
    }

    private MainWindow mainWindow;

    private MainWindow MainWindow
    {
      get { return mainWindow; }
      set
      {
        if (Equals(mainWindow, value))
        {
          return;
        }

        mainWindow = value;
        OnPropertyChanged(nameof(MainWindow));
      }
    }

    public PreMeasurementsManager(ISpectanoApp app, SpectanoMainWindowManager windowManager,
      MainWindow window)
    {
      mainWindowManager = windowManager;
      MainWindow = window;

      // Runs each time the global data manager becomes ready, so the managers are fetched again
      // and the listeners are moved to the current execution manager.
      globalDataManagerReadyHandler = new GlobalEventHandler(this,
        s =>
        {
          TracesManager = SpectanoApp.Current.GlobalDataManager.Get<TracesManager>(true);
          // Detaching from the previous instance first keeps handlers from being attached twice,
          // which would duplicate every dialog and status update.
          DetachListener(ExecutionManager);
          ExecutionManager = SpectanoApp.Current.GlobalDataManager.Get<ExecutionManager>(true);
          // The checker events can only be subscribed once the execution manager is initialized;
          // otherwise attaching is deferred to its Initialized event.
          if (ExecutionManager.IsInitialized)
          {
            AttachListener(ExecutionManager);
          }
          else
          {
            ExecutionManager.Initialized += ExecutionManager_ManagerInitialized;
          }
        }, 100, true);
      app.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);
    }
  #region Helper Functions
    /// <summary>
    /// Converts a ratio to a percentage capped at 100 and rounded with Math.Round's default to-even
    /// rule, e.g. 3 of 8 gives 37.5, rounded to 38; 9 of 8 gives 100.
    /// </summary>
    private static double ProgressInPercentage(double currentProgress, double maxProgress = 100, int decimals = 0)
    {
      return Math.Round(Math.Min(currentProgress / maxProgress * 100, 100), decimals);
    }

    /// <summary>
    /// Formats the configured current limit with the ampere unit and two decimals and inserts it
    /// into the localized main text.
    /// </summary>
    private static string GetPreMeasurementCurrentLimitMainText(double currentCheckLimit)
    {
      string limit = new DoubleWithUnit(currentCheckLimit, "A", 2, true).ToString("F2");
      return string.Format(ControlLabels.CurrentCheckLimitBeforeStartingTheMeasurement, limit);
    }

    /// <summary>
    /// Maps the dialog outcome to a command: true runs SkipPreMeasurement, false runs
    /// AbortPreMeasurement, null runs nothing and returns a completed task.
    /// </summary>
    private static Task EvaluatePreMeasurementDialogResultAsync(bool? dialogResult)
    {
      if (dialogResult == true)
      {
        return MeasurementCommands.SkipPreMeasurement.ExecuteAsync(null);
      }

      if (dialogResult == false)
      {
        return MeasurementCommands.AbortPreMeasurement.ExecuteAsync(null);
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Failed maps to false, Successful to true and any other result to null, matching the nullable
    /// Status used by the past-checks list.
    /// </summary>
    private static bool? ConvertQualityCheckResultStatus(PreMeasurementCheckResult status)
    {
      switch (status)
      {
        case PreMeasurementCheckResult.Failed:
          return false;
        case PreMeasurementCheckResult.Successful:
          return true;
        default:
          return null;
      }
    }

    private void CurrentAndDelayCheckerStatusBarUpdate(string message)
    {
      mainWindowManager.RightStatusBarText = message;
    }
    /// <summary>
    /// Length of the final pre-delay phase in seconds: the configured start delay if its check flag
    /// is set and a value exists, otherwise 0.
    /// </summary>
    private double GetPreDelayTime()
    {
      return TracesManager.Measurement.Settings.DelayMeasurementStartCheckTime &&
             TracesManager.Measurement.Settings.DelayMeasurementStartTime != null
        ? TracesManager.Measurement.Settings.DelayMeasurementStartTime.Value
        : 0;
    }

    /// <summary>
    /// True while the total delay has not yet reached its final pre-delay phase, e.g. total 60,
    /// pre-delay 10: time 30 is waiting (30 &lt; 50), time 55 is not. A null time or total makes
    /// the lifted comparison false.
    /// </summary>
    private bool CheckIfWaitingTime(double? currentTime, double? maximalTime)
    {
      var preDelay = GetPreDelayTime();
      return currentTime < (maximalTime - preDelay);
    }

    /// <summary>
    /// Chooses the title: no total delay (null or 0) means the current check, otherwise the
    /// time-delay header, or the wait-time label during the waiting phase. The same text goes to
    /// the status bar and the dialog title.
    /// </summary>
    private void InitializePreMeasurementDelayDialog(double? currentTime, double? maximalTime)
    {
      string title;
      if (maximalTime == null || Equals(maximalTime, 0.0))
      {
        title = ControlLabels.PreMeasurementDepolarizationCurrentCheckHeader;
      }
      else
      {
        title = ControlLabels.PreMeasurementTimeDelayHeader;
        if (CheckIfWaitingTime(currentTime, maximalTime))
          title = ControlLabels.GeneralTestSettingsMeasurementWaitTime;
      }

      CurrentAndDelayCheckerStatusBarUpdate(title);
      preMeasurementDialog.Title = title;
    }

    /// <summary>
    /// Reports progress within the current phase rather than over the whole delay. With total 60
    /// and pre-delay 10: at 30 s it is 30/50 = 60%; at 55 s it is (55 - 50)/10 = 50%.
    /// </summary>
    private double CalculateProgressDelayTimeInPercentage(double currentTime, double maximalTime, int decimals = 0)
    {
      double presentTime = currentTime;
      double givenMaxTime = maximalTime;
      if (CheckIfWaitingTime(currentTime, maximalTime))
      {
        var timeBefore = GetPreDelayTime();
        givenMaxTime -= timeBefore;
      }
      else
      {
        var timeBefore = maximalTime - GetPreDelayTime();
        presentTime = currentTime - timeBefore;
        givenMaxTime = GetPreDelayTime();
      }

      return Math.Round(Math.Min((presentTime / givenMaxTime * 100), 100), decimals);
    }

    /// <summary>
    /// Shows the length of the current phase, not a countdown: with total 60 and pre-delay 10 the
    /// text shows 50 s while waiting and 10 s afterwards.
    /// </summary>
    private string GetPreMeasurementTimeDelayMainText(double? currentTime, double? maximalTime)
    {
      bool iswaiting = CheckIfWaitingTime(currentTime, maximalTime);
      double? waitTime = GetPreDelayTime();
      if (iswaiting)
        waitTime = maximalTime - GetPreDelayTime();
      var timeLeft = new DoubleWithUnit(waitTime, "s").ToString("F0");

      return string.Format(ControlLabels.WaitingTimeBeforeStartingTheMeasurement, timeLeft);
    }

    /// <summary>
    /// Titles are updated even when the values are null; progress and texts are only touched when
    /// both times and the control exist.
    /// </summary>
    private void ApplyTimeDelayProgressToPreMeasurementControl(double? currentTime, double? maximalTime)
    {
      InitializePreMeasurementDelayDialog(currentTime, maximalTime);
      if (currentTime == null || maximalTime == null || preMeasurementControl == null) return;
      preMeasurementControl.Progress = CalculateProgressDelayTimeInPercentage(currentTime.Value, maximalTime.Value);

      preMeasurementControl.MainText = GetPreMeasurementTimeDelayMainText(currentTime, maximalTime);
      // Clears any measured-current text left from a current-check update.
      preMeasurementControl.AdditionalText = string.Empty;
    }

    /// <summary>
    /// Switches the dialog to the current-check view: progress is cleared, the main text shows the
    /// limit from the checker setup and the additional text shows the measured current.
    /// </summary>
    private void ApplyCurrentLimitCheckProgressToPreMeasurementControl(double? currentCheck)
    {
      string info = new DoubleWithUnit(currentCheck, "A", 2, true).ToString();
      preMeasurementDialog.Title = ControlLabels.PreMeasurementDepolarizationCurrentCheckHeader;
      CurrentAndDelayCheckerStatusBarUpdate(preMeasurementDialog.Title);


      if (currentCheck == null || preMeasurementControl == null) return;
      preMeasurementControl.Progress = null;
      double limit = ExecutionManager.PreMeasurement.CurrentAndDelayChecker.Setup
          .PreMeasurementCurrentCheckLimit;

      preMeasurementControl.MainText = GetPreMeasurementCurrentLimitMainText(limit);
      preMeasurementControl.AdditionalText =
        string.Format(ControlLabels.DepolarizationCurrentEqualsTo, info);
    }

    /// <summary>
    /// With a positive delay the control opens in delay mode with the given progress; with no delay
    /// it opens in current-check mode with null progress. The title is then set as for elapsed time
    /// 0.
    /// </summary>
    private void InitializePreMeasurementDelayControl(double maximalTime, double currentCheckLimit, double progress)
    {
      preMeasurementControl = new PreMeasurementControl
      {
        MainText = maximalTime > 0
          ? GetPreMeasurementTimeDelayMainText(0, maximalTime)
          : GetPreMeasurementCurrentLimitMainText(currentCheckLimit),
        Progress = maximalTime > 0 ? progress : (double?) null
      };
      preMeasurementDialog = PreMeasurementWindow.GetWindow(MainWindow, preMeasurementControl);

      InitializePreMeasurementDelayDialog(0, maximalTime);
      // The close button is hidden, so the dialog is closed by the checker events rather than by
      // the user.
      preMeasurementDialog.CloseButtonVisibility = Visibility.Hidden;
    }
    #endregion Helper Functions

    private void ExecutionManager_ManagerInitialized(object sender, EventArgs e)
    {
      AttachListener(ExecutionManager);
    }

    /// <summary>
    /// Subscribes every checker event handled here; DetachListener removes exactly the same set.
    /// </summary>
    private void AttachListener(ExecutionManager executionManager)
    {
      if (executionManager == null) return;

      executionManager.PreMeasurement.CurrentAndDelayChecker.Status += CurrentAndDelayChecker_Status;
      executionManager.PreMeasurement.CurrentAndDelayChecker.Started += CurrentAndDelayChecker_Started;

      executionManager.PreMeasurement.QualityChecker.Started += QualityChecker_Started;
      executionManager.PreMeasurement.QualityChecker.Progress += QualityChecker_Progress;
      executionManager.PreMeasurement.QualityChecker.Check += QualityChecker_Check;
      executionManager.PreMeasurement.QualityChecker.Results += QualityChecker_Results;
      executionManager.PreMeasurement.QualityChecker.Completed += QualityChecker_Completed;
    }

    private void DetachListener(ExecutionManager executionManager)
    {
      if (executionManager == null) return;

      executionManager.PreMeasurement.CurrentAndDelayChecker.Status -= CurrentAndDelayChecker_Status;
      executionManager.PreMeasurement.CurrentAndDelayChecker.Started -= CurrentAndDelayChecker_Started;

      executionManager.PreMeasurement.QualityChecker.Started -= QualityChecker_Started;
      executionManager.PreMeasurement.QualityChecker.Progress -= QualityChecker_Progress;
      executionManager.PreMeasurement.QualityChecker.Check -= QualityChecker_Check;
      executionManager.PreMeasurement.QualityChecker.Results -= QualityChecker_Results;
      executionManager.PreMeasurement.QualityChecker.Completed -= QualityChecker_Completed;
    }

    private void ClosePreMeasurementDialog()
    {
      preMeasurementDialog?.Close();
    }

    /// <summary>
    /// Replaces the progress view with a summary of failed checks and the list of all performed
    /// checks.
    /// </summary>
    private void InitializePreMeasurementQualityCheckControlOnFailed(
        System.Collections.ObjectModel.ObservableCollection<GuiComponents.Helper.PreMeasurementCheck> performedChecks)
    {
      preMeasurementControl.MainText = null;
      preMeasurementControl.Progress = null;
      preMeasurementControl.CurrentCheckName = ControlLabels.SomeQualityChecksFailedShortInfo;
      preMeasurementControl.CurrentCheckInfo = ControlLabels.SomeQualityChecksFailedLongInfo;
      preMeasurementControl.PastChecks = performedChecks;
    }

    /// <summary>
    /// Runs on the dispatcher after the quality checker completes: clears the status bar progress
    /// and text and closes the dialog, which lets the Started handler's modal call return.
    /// </summary>
    private void QualityCheckerCompleted()
    {
      mainWindowManager.HideProgress();
      mainWindowManager.RightStatusBarText = string.Empty;
      ClosePreMeasurementDialog();
    }

    private void QualityCheckerDone()
    {
      QualityCheckerStatusBarUpdate(ControlLabels.PreMeasurementQualityCheckHeader);
    }

    /// <summary>
    /// Shows progress only when both step values are given; otherwise the progress indicator is
    /// hidden.
    /// </summary>
    private void QualityCheckerStatusBarUpdate(string message, int? step = null, int? maxStep = null)
    {
      mainWindowManager.RightStatusBarText = message;
      if (step != null && maxStep != null)
        mainWindowManager.SetProgress(ProgressInPercentage(step.Value, maxStep.Value));
      else
        mainWindowManager.HideProgress();
    }

    /// <summary>
    /// Creates the quality-check control at 0% and a new modal dialog with the close button hidden.
    /// </summary>
    private void InitializePreMeasurementQualityCheckControl()
    {
      preMeasurementControl = new PreMeasurementControl {
        MainText = ControlLabels.PreMeasurementQualityCheckStatus,
        Progress = 0
      };
      preMeasurementDialog = PreMeasurementWindow.GetWindow(MainWindow, preMeasurementControl);

      preMeasurementDialog.Title = ControlLabels.PreMeasurementQualityCheckHeader;
      preMeasurementDialog.CloseButtonVisibility = Visibility.Hidden;
    }

    /// <summary>
    /// Records each check's result once. Failure messages are joined, skipping empty ones; results
    /// with an already listed name are ignored.
    /// </summary>
    private void QualityChecker_Results(object sender, PresentResultCheckEventArgs e)
    {
#pragma warning disable REFA001 // Parameter is captured into the state of the enclosing type.
      // Handlers queue their UI work on the main window's dispatcher; if any link of that chain is
      // null the update is silently dropped.
      mainWindowManager?.MainWindow?.Dispatcher?.BeginInvoke(new Action(() =>
      {
#pragma warning restore REFA001 // Parameter is captured into the state of the enclosing type.
        bool? status = ConvertQualityCheckResultStatus(e.ResultStatus);
        string info = null;

        // Details are collected only for checks that did not succeed; successful checks are listed
        // without info.
        if (status != true && e.Messages != null)
        {
          info = string.Join(Environment.NewLine, e.Messages.Where(m => !string.IsNullOrEmpty(m)));
        }

        var preMeasurementControlLocal = preMeasurementControl;
        if (preMeasurementControlLocal.PastChecks == null)
          preMeasurementControlLocal.PastChecks = new System.Collections.ObjectModel.ObservableCollection<GuiComponents.Helper.PreMeasurementCheck>();
        if (preMeasurementControl.PastChecks.FirstOrDefault(p =>
          p.Name.Equals(e.Name)) == null)
        {
          preMeasurementControl.PastChecks.Add(new GuiComponents.Helper.PreMeasurementCheck { Name = e.Name, Info = info, Status = status });
        }

        int numberOfRegisteredChecks =
            ExecutionManager.PreMeasurement.QualityChecker.ChecksToBePerformed.NumberOfQualityChecks;
        // Only when every registered check has reported is the outcome evaluated; any failed or
        // unknown result keeps the status at Warning, so the user's dialog choice decides.
        if (preMeasurementControl.PastChecks.Count == numberOfRegisteredChecks)
        {
          if (preMeasurementControl.PastChecks.Any(c => c.Status != true))
          {
            qualityCheckStatus = PreMeasurementStatus.Warning;
            InitializePreMeasurementQualityCheckControlOnFailed(preMeasurementControl?.PastChecks);
          }
        }
      }));
    }

    /// <summary>
    /// Shows the name and description of the check now running.
    /// </summary>
    private void QualityChecker_Check(object sender, PresentCheckEventArgs e)
    {
#pragma warning disable REFA001 // Parameter is captured into the state of the enclosing type.
      mainWindowManager?.MainWindow?.Dispatcher?.BeginInvoke(new Action(() =>
      {
#pragma warning restore REFA001 // Parameter is captured into the state of the enclosing type.
        preMeasurementControl.CurrentCheckName = e.Identifier;
        preMeasurementControl.CurrentCheckInfo = e.Description;
      }));
    }

    private void QualityChecker_Progress(object sender, PresentProgressEventArgs e)
    {
#pragma warning disable REFA001 // Parameter is captured into the state of the enclosing type.
      mainWindowManager?.MainWindow?.Dispatcher?.BeginInvoke(new Action(() =>
      {
#pragma warning restore REFA001 // Parameter is captured into the state of the enclosing type.
        // The dialog bar shows progress reported by the event, while the status bar shows
        // completed steps over the overall total read at start; reaching that total switches the
        // status bar to the plain header.
        int totalStepsCompleted = ExecutionManager.PreMeasurement.QualityChecker.ChecksToBePerformed
          .TotalNumberOfStepsCompleted;
        preMeasurementControl.Progress = ProgressInPercentage(e.StepsCompleted, e.TotalSteps);

        if (totalSteps == totalStepsCompleted)
          QualityCheckerDone();
        else
          QualityCheckerStatusBarUpdate(ControlLabels.PreMeasurementQualityCheckHeader, totalStepsCompleted, totalSteps);
      }));
    }

    /// <summary>
    /// Status and total step count are set on the raising thread before the dialog work is queued,
    /// so later events can see them.
    /// </summary>
    private void QualityChecker_Started(object sender, EventArgs e)
    {
      qualityCheckStatus = PreMeasurementStatus.Warning;

      totalSteps = ExecutionManager?.PreMeasurement?.QualityChecker?.ChecksToBePerformed?.TotalNumberOfSteps;
#pragma warning disable REFA001 // Parameter is captured into the state of the enclosing type.
      mainWindowManager?.MainWindow?.Dispatcher?.BeginInvoke(new Action(async () =>
      {
#pragma warning restore REFA001 // Parameter is captured into the state of the enclosing type.

        QualityCheckerStatusBarUpdate(ControlLabels.PreMeasurementQualityCheckHeader);
        InitializePreMeasurementQualityCheckControl();
        // The dialog blocks this queued action until it is closed; the status fields are only read
        // afterwards.
        var result = preMeasurementDialog.ShowModalDialog(MainWindow);
        // Success discards the dialog result so no command runs, failure forces an abort, and
        // Warning leaves the user's choice of skip (true) or abort (false).
        if (qualityCheckStatus == PreMeasurementStatus.Successful)
          result = null;
        else if (qualityCheckStatus == PreMeasurementStatus.Failed)
          result = false;

        await EvaluatePreMeasurementDialogResultAsync(result).ConfigureAwait(true);
      }));
    }

    private void QualityChecker_Completed(object sender, EventArgs e)
    {
      // Set before the close is queued, so when the modal call returns the Started handler sees
      // Successful and runs no command.
      qualityCheckStatus = PreMeasurementStatus.Successful;
#pragma warning disable REFA001 // Parameter is captured into the state of the enclosing type.
      mainWindowManager?.MainWindow?.Dispatcher?.BeginInvoke(
#pragma warning restore REFA001 // Parameter is captured into the state of the enclosing type.
        (Action) QualityCheckerCompleted);
    }

    /// <summary>
    /// The event value carries the measurement setup, whose delay time decides whether the dialog
    /// opens in delay mode or current-check mode.
    /// </summary>
    private void CurrentAndDelayChecker_Started(object sender, EventArgs<SolbeLor.SpectanoEngine.Data.MeasurementSetup> e)
    {
      currentAndDelayCheckStatus = PreMeasurementStatus.Warning;
#pragma warning disable REFA001 // Parameter is captured into the state of the enclosing type.
      mainWindowManager?.MainWindow?.Dispatcher?.BeginInvoke(new Action(async () =>
      {
#pragma warning restore REFA001 // Parameter is captured into the state of the enclosing type.
        InitializePreMeasurementDelayControl(e.Value.PreMeasurementDelayTime, e.Value.PreMeasurementCurrentCheckLimit, 0);
        var result = preMeasurementDialog.ShowModalDialog(mainWindowManager.MainWindow);

        // Same rule as for the quality check: success runs nothing, failure aborts, Warning uses
        // the dialog result.
        if (currentAndDelayCheckStatus == PreMeasurementStatus.Successful)
          result = null;
        else if (currentAndDelayCheckStatus == PreMeasurementStatus.Failed)
          result = false;

        await EvaluatePreMeasurementDialogResultAsync(result).ConfigureAwait(true);
      }));
    }

    /// <summary>
    /// Routes each status update: a final outcome closes the dialog, otherwise a time-delay or
    /// current reading refreshes the control.
    /// </summary>
    private void CurrentAndDelayChecker_Status(object sender, PreMeasurementStatusEventArgs e)
    {
#pragma warning disable REFA001 // Parameter is captured into the state of the enclosing type.
      mainWindowManager?.MainWindow?.Dispatcher?.BeginInvoke(new Action(() =>
      {
#pragma warning restore REFA001 // Parameter is captured into the state of the enclosing type.
        // Despite its name this local holds the total delay; it is passed as the maximal time,
        // while TimeDelay is the elapsed time.
        double? currentTime = e.TotalTimeDelay;
        if (e.Status == PreMeasurementStatus.Successful ||
            e.Status == PreMeasurementStatus.Failed)
        {
          // Stored before the dialog is closed, because the Started handler reads it as soon as
          // the modal call returns.
          currentAndDelayCheckStatus = e.Status;
          CurrentAndDelayCheckerStatusBarUpdate(string.Empty);
          ClosePreMeasurementDialog();
        }
        else if (e.TimeDelay != null)
        {
          ApplyTimeDelayProgressToPreMeasurementControl(e.TimeDelay == null ? (double?)null : e.TimeDelay, currentTime);
        }
        else if (e.Current != null)
        {
          // Used only when no time delay was reported, i.e. during the depolarization current
          // check.
          ApplyCurrentLimitCheckProgressToPreMeasurementControl(e.Current);
        }
      }));
    }
  }
}
