using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// A cancelable worker on its own task. Reports go to the UI thread that started it, otherwise to
    /// the default scheduler.
    /// </summary>
    internal abstract class BackgroundWorkerBase : IDiranaBackgroundWorker
    {
        private readonly object runLock = new object();
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        private volatile bool isBusy;
        private TaskScheduler nextRun;

        public DiranaDevice Device { get; protected set; }

        public bool IsBusy => isBusy;

        public bool CancellationPending => cancellation.IsCancellationRequested;

        public TaskScheduler SynchronizationContext { get; private set; } = TaskScheduler.Default;

        protected CancellationToken CancellationToken => cancellation.Token;

        /// <summary>
        /// Starts a run. A run that was told to stop is let complete first (a caller may be one of
        /// its own reports, which it waits for); the worker then runs again.
        /// </summary>
        public void RunWorkerAsync()
        {
            var scheduler = IsUserInterfaceContext(System.Threading.SynchronizationContext.Current)
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;
            lock (runLock)
            {
                if (isBusy)
                {
                    if (!CancellationPending)
                    {
                        throw new InvalidOperationException("The worker is already running.");
                    }
                    nextRun = scheduler;
                    return;
                }
                isBusy = true;
            }
            Run(scheduler);
        }

        private void Run(TaskScheduler scheduler)
        {
            cancellation = new CancellationTokenSource();
            SynchronizationContext = scheduler;
            Task.Factory.StartNew(DoWork, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueWith(task =>
                {
                    // The run is completed (with its own cancellation) before the worker counts as
                    // free or runs again.
                    try
                    {
                        WorkCompleted(task);
                    }
                    finally
                    {
                        TaskScheduler again;
                        lock (runLock)
                        {
                            again = nextRun;
                            nextRun = null;
                            isBusy = again != null;
                        }
                        if (again != null)
                        {
                            Run(again);
                        }
                    }
                }, TaskScheduler.Default);
        }

        /// <summary>
        /// Only a UI thread's context keeps running posted work for as long as the worker runs; other
        /// contexts (a one-shot pump such as AsyncPump's, a test runner's) may stop taking work once the
        /// call that started the worker returns, and the reports would be lost.
        /// </summary>
        private static bool IsUserInterfaceContext(System.Threading.SynchronizationContext context)
        {
            return context is System.Windows.Forms.WindowsFormsSynchronizationContext
                || context?.GetType().FullName == "System.Windows.Threading.DispatcherSynchronizationContext";
        }

        public void CancelAsync()
        {
            lock (runLock)
            {
                nextRun = null;
            }
            cancellation.Cancel();
        }

        protected abstract void DoWork();

        protected abstract void WorkCompleted(Task task);
    }
}
