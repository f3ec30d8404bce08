using System;
using System.Threading;

namespace SolbeLor.Tools.Common.EventManagement
{
    /// <summary>
    /// A subscription to a <see cref="GlobalEvent{T}"/>: the handler, its owner (for the event tree)
    /// and its priority. Handlers with a lower priority value run first; the default is 100.
    /// </summary>
    public class GlobalEventHandler<T>
    {
        public const int DefaultPriority = 100;

        private readonly Action<object, T> handler;
        private readonly SynchronizationContext context;
        private readonly int creatorThreadId;

        /// <param name="owner">The object the handler belongs to; may be null.</param>
        /// <param name="handler">Called with the sender and the event's value.</param>
        /// <param name="priority">Handlers run in ascending order of priority.</param>
        /// <param name="synchronized">Runs the handler on the synchronization context (the UI thread)
        /// the handler was created on when the event is raised elsewhere.</param>
        public GlobalEventHandler(object owner, Action<object, T> handler, int priority = DefaultPriority, bool synchronized = false)
            : this(owner, handler, handler, priority, synchronized)
        {
        }

        internal GlobalEventHandler(object owner, Action<object, T> handler, Delegate target, int priority, bool synchronized)
        {
            this.handler = handler ?? throw new ArgumentNullException(nameof(handler));
            Owner = owner;
            Target = target;
            Priority = priority;
            if (synchronized)
            {
                context = SynchronizationContext.Current;
                creatorThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        public object Owner { get; }

        public int Priority { get; }

        /// <summary>
        /// The delegate the caller gave, described in the event tree.
        /// </summary>
        internal Delegate Target { get; }

        internal void Invoke(object sender, T args)
        {
            if (context != null && Thread.CurrentThread.ManagedThreadId != creatorThreadId)
                context.Send(_ => handler(sender, args), null);
            else
                handler(sender, args);
        }

        public override string ToString()
        {
            return $"{Priority,8}  {Owner?.GetType().Name ?? "(no owner)"}: {Target.Method.DeclaringType?.Name}.{Target.Method.Name}";
        }
    }

    /// <summary>
    /// A subscription to a <see cref="GlobalEvent"/>; the handler receives the sender only.
    /// </summary>
    public class GlobalEventHandler : GlobalEventHandler<EventArgs>
    {
        public GlobalEventHandler(object owner, Action<object> handler, int priority = DefaultPriority, bool synchronized = false)
            : base(owner, (sender, e) => handler(sender), handler, priority, synchronized)
        {
        }
    }
}
