/*
 * Holds a measurement start behind two optional waits from the setup: a delay counted in whole
 * seconds, then polling of the standby current until it is at or below the limit.
 * PerformPreMeasurementAsync runs them in that order, raises Started, Status and Completed, and
 * turns the IsAborted and IsSkipped flags into the final status. Abort and Skip set their flag and
 * cancel the current token source, which ends whichever wait is active.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data;
using DeviceAction = SolbeLor.SpectanoEngine.Engine.Messages.Action;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements
{
    /// <summary>
    /// Holds the measurement back before it starts: first for the configured delay time, then
    /// until the depolarisation current of the active channels has fallen to the configured limit.
    /// Both report their state every second through Status.
    /// </summary>
    public class PreMeasurementCurrentAndDelayChecker
    {
        /// <summary>
        /// Serves both as the polling period of each wait and as the time base for the current's
        /// rate of change.
        /// </summary>
        private const int IntervalInMilliseconds = 1000;
        /// <summary>
        /// Replaced at the start of every run, since a cancelled source stays cancelled; Abort and
        /// Skip cancel whichever instance is current.
        /// </summary>
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        public event EventHandler<PreMeasurementStatusEventArgs> Status;
        public event EventHandler<EventArgs<MeasurementSetup>> Started;
        public event EventHandler Completed;

        public PreMeasurementCurrentAndDelayChecker(SpectanoMeasurementTaskHandler measurementTaskHandler, MeasurementSetup setup)
        {
            MeasurementTaskHandler = measurementTaskHandler;
            Setup = setup;
        }

        public SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; }

        public MeasurementSetup Setup { get; set; }

        public bool IsRunning { get; private set; }

        public bool IsSkipped { get; private set; }

        public bool IsAborted { get; private set; }

        public void Reset()
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("Cannot reset running current and delay check.");
            }
            IsSkipped = false;
            IsAborted = false;
        }

        /// <summary>
        /// Ends the wait; the measurement is not started.
        /// </summary>
        public void Abort()
        {
            // The flag is set before cancelling so that the status computed after the waits return
            // already sees it.
            IsAborted = true;
            cancellation.Cancel();
        }

        /// <summary>
        /// Ends the wait; the measurement starts at once.
        /// </summary>
        public void Skip()
        {
            IsSkipped = true;
            cancellation.Cancel();
        }

        /// <summary>
        /// Returns true when the measurement may start.
        /// </summary>
        public async Task<bool> PerformPreMeasurementAsync()
        {
            var setup = Setup ?? throw new InvalidOperationException("No measurement setup given.");
            // Flags are cleared here as well, so an Abort or Skip made before this call does not
            // carry into the new run.
            IsSkipped = false;
            IsAborted = false;
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            IsRunning = true;
            try
            {
                Started?.Invoke(this, new EventArgs<MeasurementSetup>(setup));
                RaiseStatus(new PreMeasurementStatusEventArgs(PreMeasurementStatus.Running));

                if (setup.PreMeasurementDelay)
                {
                    await WaitDelayAsync(setup.PreMeasurementDelayTime, token).ConfigureAwait(false);
                }
                // The current check runs only if the delay ended without cancellation, so a Skip
                // or Abort during the delay also skips the current wait.
                if (setup.PreMeasurementCurrentCheck && !token.IsCancellationRequested)
                {
                    await WaitForCurrentAsync(setup, token).ConfigureAwait(false);
                }

                // Abort outranks Skip; with neither set, the waits ended by themselves and the
                // status is Passed.
                var status = IsAborted ? PreMeasurementStatus.Aborted : IsSkipped ? PreMeasurementStatus.Skipped : PreMeasurementStatus.Passed;
                RaiseStatus(new PreMeasurementStatusEventArgs(status));
                return !IsAborted;
            }
            catch (Exception x)
            {
                // Any exception from an event handler or the device becomes a Failed status and a
                // false result instead of propagating.
                EngineLogging.WriteException(x, "The current and delay check failed.", this);
                RaiseStatus(new PreMeasurementStatusEventArgs(PreMeasurementStatus.Failed));
                return false;
            }
            finally
            {
                IsRunning = false;
                Completed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reports elapsed and total time in seconds.
        /// </summary>
        private async Task WaitDelayAsync(double totalSeconds, CancellationToken token)
        {
            // Example: 2.5 seconds reports elapsed 0, 1 and 2 with a one-second wait after each,
            // then the final report of 3 of 2.5; a total of zero skips the loop and only the final
            // report 0 of 0 is made.
            for (int elapsed = 0; elapsed < totalSeconds && !token.IsCancellationRequested; elapsed++)
            {
                RaiseStatus(new PreMeasurementStatusEventArgs(elapsed, totalSeconds));
                await Delay(token).ConfigureAwait(false);
            }
            if (!token.IsCancellationRequested)
            {
                RaiseStatus(new PreMeasurementStatusEventArgs((int)Math.Ceiling(totalSeconds), totalSeconds));
            }
        }

        /// <summary>
        /// Reports the larger of the active channels' currents (amperes) and its change per second.
        /// </summary>
        private async Task WaitForCurrentAsync(MeasurementSetup setup, CancellationToken token)
        {
            // The standby readings are sampled as for the idle-current step of the quality checks.
            var device = MeasurementTaskHandler.Device;
            device.Action(DeviceAction.SetNumberOfMeasurementsPerSinglePoint, 1);
            device.Action(DeviceAction.SetMeasurementFrequency, 5);
            device.Action(DeviceAction.SetMeasurementFrequencyForPSS, 5);

            double? previous = null;
            while (!token.IsCancellationRequested)
            {
                // With neither channel active the current stays 0, which meets any limit of zero
                // or more on the first reading.
                double current = 0;
                if (setup.Channel1.IsActive)
                {
                    current = Math.Abs(MeasurementTaskHandler.StandbyMeasurementChannel1);
                }
                if (setup.Channel2.IsActive)
                {
                    current = Math.Max(current, Math.Abs(MeasurementTaskHandler.StandbyMeasurementChannel2));
                }

                // Because the interval is 1000 ms the factor is 1: a fall from 3e-9 A to 2e-9 A
                // reports -1e-9 A per second.
                double rate = previous.HasValue ? (current - previous.Value) * 1000.0 / IntervalInMilliseconds : 0.0;
                RaiseStatus(new PreMeasurementStatusEventArgs(current, rate));
                // The limit is inclusive, and reaching it ends the wait without another delay.
                if (current <= setup.PreMeasurementCurrentCheckLimit)
                {
                    return;
                }
                previous = current;
                await Delay(token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Cancellation is swallowed so the callers leave their loops through the token check,
        /// instead of an exception reaching the catch in PerformPreMeasurementAsync and reporting
        /// Failed.
        /// </summary>
        private static async Task Delay(CancellationToken token)
        {
            try
            {
                await Task.Delay(IntervalInMilliseconds, token).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
            }
        }

        private void RaiseStatus(PreMeasurementStatusEventArgs args)
        {
            Status?.Invoke(this, args);
        }
    }
}
