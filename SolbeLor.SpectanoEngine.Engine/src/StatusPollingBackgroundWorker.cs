/*
 * Polls a device's status in a background loop and turns what it sees into progress signals that
 * are handled on a separate task. DoWork waits while the device is disconnected, then reads the
 * status from the virtual device or by sending a request message. It queues each changed status
 * under the device lock and signals status, online, upload, reconnect and port-cycle events
 * through StatusPollingWorkerProgressChanged. StatusPollingWorkerProgressChangedWorker dispatches
 * each signal to a device method unless cancellation was requested. WorkCompleted runs after the
 * loop ends and marks the device offline.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.Messages;

namespace SolbeLor.SpectanoEngine.Engine
{
    internal sealed class StatusPollingBackgroundWorker : BackgroundWorkerBase
    {
        /// <summary>
        /// Remaining recovery attempts before polling gives up; reset to EngineCommonDefs.Retries
        /// at the start of DoWork and after every status reply, and decremented on each missing
        /// reply.
        /// </summary>
        private int cyclePortRetries = 2;

        public StatusPollingBackgroundWorker(DiranaDevice device)
        {
            Device = device;
        }

        protected override void DoWork()
        {
            try
            {
                // Resetting here gives each run of DoWork the full recovery budget.
                cyclePortRetries = EngineCommonDefs.Retries;
                while (true)
                {
                    EngineLogging.WriteDebug("StatusPollingBackgroundWorker.DoWork: Worker is still alive ....");

                    if (CancellationToken.IsCancellationRequested)
                        break;

                    if (!Device.IsConnected)
                    {
                        // IsOnline is cleared here, so the offline transition is reported only
                        // once per disconnect rather than on every pass.
                        if (Device.IsOnline && !CancellationToken.IsCancellationRequested)
                        {
                            Device.IsOnline = false;
                            Device.SetDirtyFlags();
                            StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.OnlineChanged);
                            EngineLogging.WriteInformation("StatusPollingBackgroundWorker.DoWork: Device went offline.");
                        }

                        // Each wait pass signals a reconnect attempt and then sleeps
                        // TryReconnectTimer; cancellation after the sleep returns from DoWork
                        // directly, which still runs the finally block.
                        while (!Device.IsConnected)
                        {
                            EngineLogging.WriteDebug("StatusPollingBackgroundWorker.DoWork: Waiting for connected device ....");

                            if (CancellationToken.IsCancellationRequested)
                                break;
                            StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.TryReconnect);
                            Thread.Sleep(Device.TryReconnectTimer);

                            if (CancellationToken.IsCancellationRequested)
                                return;
                        }
                    }

                    if (Device.IsVirtualDevice)
                    {
                        // A virtual device needs no request or retry handling; its status is
                        // compared directly and copied only when it differs.
                        if (Device.DeviceStatus.IsDifferent(Device.VirtualDiranaDevice.Status))
                        {
                            Device.DeviceStatus.SetStatus(Device.VirtualDiranaDevice.Status);
                            // StatusToReport is changed here only while holding Device.LockObject.
                            lock (Device.LockObject)
                            {
                                Device.StatusToReport.Enqueue(new Status(Device.DeviceStatus));
                            }

                            // The dirty flag is cleared before StatusChanged is signalled.
                            Device.IsStatusDirty = false;
                            StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.StatusChanged);
                        }
                    }
                    else
                    {
                        // ProcessMessage is given the retry count and receive timeout; a null
                        // result is treated as no reply at all.
                        var check = Device.ProcessMessage(new RequestStatusMessage(), EngineCommonDefs.Retries,
                            EngineCommonDefs.RxTimeout);
                        // If we do not receive any message, we want an error to force an exit
                        if (check == null)
                        {
                            // The test is >= 0, so if Retries were 2, the counter goes 2, 1, 0
                            // over three CyclePort signals, and the fourth missing reply in a row
                            // throws.
                            if (cyclePortRetries >= 0)
                            {
                                EngineLogging.WriteDebug($"{nameof(StatusPollingBackgroundWorker)}.{nameof(DoWork)}: Try to recover #{cyclePortRetries} ....");
                                --cyclePortRetries;
                                StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.CyclePort);
                            }
                            else
                            {
                                EngineLogging.WriteError("StatusPollingBackgroundWorker.DoWork: Status polling failed!");
                                // Throwing ends the loop; the catch below traces and rethrows it,
                                // and WorkCompleted then reports the error and marks the device offline.
                                throw new Exception("Status polling failed.");
                            }
                        }
                        else if (check is StatusInformationMessage statusInformationMessage)
                        {
                            // Replies of any other message type fall through without resetting the
                            // retry counter.
                            if (!CancellationToken.IsCancellationRequested)
                            {
                                cyclePortRetries = EngineCommonDefs.Retries;
                                if (Device.DeviceStatus.IsDifferentToMessageStatus(statusInformationMessage))
                                {
                                    Device.DeviceStatus.SetStatusFromMessage(statusInformationMessage);
                                    lock (Device.LockObject)
                                    {
                                        Device.StatusToReport.Enqueue(new Status(Device.DeviceStatus));
                                    }

                                    // A status error is only logged at critical level; polling
                                    // continues.
                                    if (Device.DeviceStatus.HasError())
                                    {
                                        EngineLogging.WriteCritical("Status error: " + Device.DeviceStatus.GetStatusString());
                                    }

                                    Device.IsStatusDirty = false;
                                    StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.StatusChanged);
                                }
                            }
                        }
                    }

                    // This is checked on every pass, so UploadResults is signalled again each pass
                    // while the flag stays set.
                    if (Device.DeviceStatus.Runtime.ResultsAvailable)
                    {
                        StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.UploadResults);
                    }

                    // Keep online state in relation to device status ...
                    if (!Device.IsOnline)
                    {
                        // This is reached after any pass that did not throw, including one whose
                        // request got no reply, and it signals OnlineChanged and then
                        // UploadResults on the transition.
                        Device.IsOnline = true;
                        StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.OnlineChanged);
                        EngineLogging.WriteInformation("Device went online.");
                        StatusPollingWorkerProgressChanged((int) WorkCompletedStatus.UploadResults);
                    }
                    // StatusPollingTimer sets the pause between polls.
                    Thread.Sleep(Device.StatusPollingTimer);
                }
            }
            catch (Exception exception)
            {
                // Rethrowing faults the task, so WorkCompleted sees the exception.
                Trace.WriteLine("statusPollingWorker_DoWork in the Catch Block: CancellationPending = " + exception);
                throw;
            }
            finally
            {
                EngineLogging.WriteInformation("StatusPollingBackgroundWorker.DoWork: Completed and should no longer be busy!");
            }
        }

        /// <summary>
        /// Cancellation is checked first, so a run that was cancelled and also faulted logs only
        /// the cancellation. Afterwards the device is marked dirty and offline, and its online
        /// change is raised in every case.
        /// </summary>
        protected override void WorkCompleted(Task task)
        {
            if (CancellationToken.IsCancellationRequested)
            {
                EngineLogging.WriteInformation("StatusPollingBackgroundWorker.WorkCompleted: Is cancelled!");
            }
            else if (task.Exception != null || task.IsFaulted)
            {
                // DoWork traces and rethrows its exceptions, so this branch runs when polling
                // failed or the task itself faulted.
                EngineLogging.WriteError("StatusPollingBackgroundWorker.WorkCompleted: " + task.Exception.Message + " Status: " + Device.DeviceStatus.GetStatusString());

                // OnStatusPollingError runs on its own task, so WorkCompleted goes on without
                // waiting for it.
                Task.Run(() =>
                {
                    Device.OnStatusPollingError();
                });
            }

            Device.SetDirtyFlags();
            Device.IsOnline = false;
            Device.OnOnlineStateChanged();
            EngineLogging.WriteInformation("StatusPollingBackgroundWorker.WorkCompleted: Completed and should no longer be busy!");
        }

        private void StatusPollingWorkerProgressChanged(int progressPercentage)
        {
            // The signal is handled on the scheduler held in SynchronizationContext. Passing
            // CancellationToken keeps the task from starting if cancellation was already
            // requested, and AttachedToParent ties it to an enclosing task when there is one.
            Task.Factory.StartNew(() =>
            {
                StatusPollingWorkerProgressChangedWorker(progressPercentage);
            }, CancellationToken, TaskCreationOptions.AttachedToParent, SynchronizationContext);
        }

        /// <summary>
        /// Cancellation is re-checked before each device call because it can be requested while the
        /// handler is running. Integer values that match no case are ignored.
        /// </summary>
        private void StatusPollingWorkerProgressChangedWorker(int progress)
        {
            EngineLogging.WriteInformation($"{nameof(StatusPollingBackgroundWorker)}: {nameof(progress)} = {progress}");
            if (!CancellationToken.IsCancellationRequested)
            {
                switch ((WorkCompletedStatus) progress)
                {
                    case WorkCompletedStatus.StatusChanged:
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            Device.OnStatusChanged();
                        }

                        break;
                    case WorkCompletedStatus.OnlineChanged:
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            // SynchronizeUp runs only when the device is online, and
                            // OnOnlineStateChanged is raised for both directions.
                            if (Device.IsOnline)
                            {
                                if (!CancellationToken.IsCancellationRequested)
                                {
                                    Device.SynchronizeUp();
                                }
                            }

                            if (!CancellationToken.IsCancellationRequested)
                            {
                                Device.OnOnlineStateChanged();
                            }
                        }
                        break;
                    case WorkCompletedStatus.UploadResults:
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            Device.UploadMeasurementResults();
                        }

                        break;
                    case WorkCompletedStatus.TryReconnect:
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            Device.OnTryReconnect();
                        }

                        break;
                    case WorkCompletedStatus.CyclePort:
                        // The error is logged even when cancellation then skips CyclePort.
                        EngineLogging.WriteError("Performing CyclePort due to FTDI USB driver communication errors");
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            Device.CyclePort();
                        }

                        break;
                }
            }
        }
    }
}
