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
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        private volatile bool isBusy;

        public DiranaDevice Device { get; protected set; }

        public bool IsBusy => isBusy;

        public bool CancellationPending => cancellation.IsCancellationRequested;

        public TaskScheduler SynchronizationContext { get; private set; } = TaskScheduler.Default;

        protected CancellationToken CancellationToken => cancellation.Token;

        public void RunWorkerAsync()
        {
            if (isBusy)
            {
                throw new InvalidOperationException("The worker is already running.");
            }
            isBusy = true;
            cancellation = new CancellationTokenSource();
            SynchronizationContext = IsUserInterfaceContext(System.Threading.SynchronizationContext.Current)
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;
            Task.Factory.StartNew(DoWork, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueWith(task =>
                {
                    isBusy = false;
                    WorkCompleted(task);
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
            cancellation.Cancel();
        }

        protected abstract void DoWork();

        protected abstract void WorkCompleted(Task task);
    }
}
