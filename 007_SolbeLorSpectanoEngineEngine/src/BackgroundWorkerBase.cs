using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// A cancelable worker on its own task. Reports go to the scheduler of the thread that started
    /// it (the default scheduler when that thread has no synchronization context).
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
            SynchronizationContext = System.Threading.SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;
            Task.Factory.StartNew(DoWork, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueWith(task =>
                {
                    isBusy = false;
                    WorkCompleted(task);
                }, TaskScheduler.Default);
        }

        public void CancelAsync()
        {
            cancellation.Cancel();
        }

        protected abstract void DoWork();

        protected abstract void WorkCompleted(Task task);
    }
}
