using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace SolbeLor.Tools.Common.EventManagement
{
    /// <summary>
    /// An event whose handlers run one after the other in ascending order of their priority
    /// (equal priorities in the order they subscribed), so that, for example, the managers that
    /// others depend on are initialised first. Events created with a manager show up in its
    /// <see cref="GlobalEventManager.DumpEventTree"/>.
    /// </summary>
    public class GlobalEvent<T> : IDescribedEvent
    {
        private readonly List<GlobalEventHandler<T>> handlers = new List<GlobalEventHandler<T>>();
        private int delayedRaisePending;

        public GlobalEvent(object owner, string name)
            : this(owner, name, GlobalEventManager.Default)
        {
        }

        protected internal GlobalEvent(object owner, string name, GlobalEventManager manager)
        {
            Owner = owner;
            Name = name;
            Manager = manager;
            manager?.Register(this);
        }

        public object Owner { get; }

        public string Name { get; }

        /// <summary>
        /// The manager that lists this event; null for an event outside the event tree.
        /// </summary>
        public GlobalEventManager Manager { get; }

        public void Subscribe(GlobalEventHandler<T> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (handlers)
            {
                if (handlers.Contains(handler))
                    return;

                // Inserted behind every handler of the same or a lower priority value.
                int index = handlers.FindLastIndex(h => h.Priority <= handler.Priority) + 1;
                handlers.Insert(index, handler);
            }
        }

        public void Remove(GlobalEventHandler<T> handler)
        {
            lock (handlers)
                handlers.Remove(handler);
        }

        public void ClearSubscribers()
        {
            lock (handlers)
                handlers.Clear();
        }

        /// <summary>
        /// Calls the subscribed handlers in order of priority. A handler removed by an earlier one
        /// during the same raise is not called.
        /// </summary>
        public void Raise(object sender, T args)
        {
            GlobalEventHandler<T>[] current;
            lock (handlers)
                current = handlers.ToArray();

            foreach (var handler in current)
            {
                lock (handlers)
                {
                    if (!handlers.Contains(handler))
                        continue;
                }

                handler.Invoke(sender, args);
            }
        }

        /// <summary>
        /// Raises the event later, through the synchronization context of the caller (the thread
        /// pool without one). Further delayed raises before it has run are merged into it.
        /// </summary>
        protected void RaiseDelayed(object sender, T args)
        {
            if (Interlocked.Exchange(ref delayedRaisePending, 1) == 1)
                return;

            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            context.Post(_ =>
            {
                Interlocked.Exchange(ref delayedRaisePending, 0);
                Raise(sender, args);
            }, null);
        }

        string IDescribedEvent.Describe()
        {
            var text = new StringBuilder();
            text.Append(Name).Append(" (").Append(Owner?.GetType().Name ?? "no owner").AppendLine(")");
            lock (handlers)
            {
                foreach (var handler in handlers)
                    text.Append("  ").AppendLine(handler.ToString());
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// A global event without a value; its handlers receive the sender only.
    /// </summary>
    public class GlobalEvent : GlobalEvent<EventArgs>
    {
        public GlobalEvent(object owner, string name)
            : base(owner, name)
        {
        }

        public void Raise(object sender)
        {
            Raise(sender, EventArgs.Empty);
        }

        public void RaiseDelayed(object sender)
        {
            RaiseDelayed(sender, EventArgs.Empty);
        }
    }
}
