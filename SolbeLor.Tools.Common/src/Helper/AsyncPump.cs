using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolbeLor.Tools.Common.Helper
{
    /// <summary>
    /// Runs an asynchronous method to its end from synchronous code. Its continuations run on the
    /// calling thread through a private synchronization context, so awaiting code that comes back to
    /// its context cannot dead-lock the blocked caller.
    /// </summary>
    public static class AsyncPump
    {
        public static void Run(Func<Task> func)
        {
            Run<object>(async () =>
            {
                await func().ConfigureAwait(true);
                return null;
            });
        }

        public static T Run<T>(Func<Task<T>> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            var previousContext = SynchronizationContext.Current;
            var context = new SingleThreadSynchronizationContext();
            try
            {
                SynchronizationContext.SetSynchronizationContext(context);

                var task = func();
                if (task == null)
                    throw new InvalidOperationException("No task provided.");
                task.ContinueWith(_ => context.Complete(), TaskScheduler.Default);

                context.RunOnCurrentThread();
                return task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        /// <summary>
        /// Queues posted work and runs it on the thread that called <see cref="RunOnCurrentThread"/>
        /// until <see cref="Complete"/> is called.
        /// </summary>
        private sealed class SingleThreadSynchronizationContext : SynchronizationContext
        {
            private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue =
                new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                throw new NotSupportedException("Synchronous sending is not supported.");
            }

            public void RunOnCurrentThread()
            {
                foreach (var workItem in queue.GetConsumingEnumerable())
                    workItem.Key(workItem.Value);
            }

            public void Complete()
            {
                queue.CompleteAdding();
            }
        }
    }
}
