using System;
using System.Collections.Generic;
using System.Text;

namespace SolbeLor.Tools.Common.EventManagement
{
    /// <summary>
    /// Keeps track of the global events (without keeping them alive) and describes them with their
    /// handlers for diagnosis.
    /// </summary>
    public class GlobalEventManager
    {
        private readonly List<WeakReference> events = new List<WeakReference>();

        /// <summary>
        /// The manager of the events created without one given.
        /// </summary>
        internal static GlobalEventManager Default { get; } = new GlobalEventManager();

        internal void Register(IDescribedEvent globalEvent)
        {
            lock (events)
            {
                events.RemoveAll(e => !e.IsAlive);
                events.Add(new WeakReference(globalEvent));
            }
        }

        /// <summary>
        /// Each living event with its subscribed handlers in the order they run: priority, owner
        /// type and handler method.
        /// </summary>
        public string DumpEventTree()
        {
            var text = new StringBuilder();
            text.AppendLine("Global events:");
            lock (events)
            {
                foreach (var reference in events)
                {
                    if (reference.Target is IDescribedEvent globalEvent)
                        text.Append(globalEvent.Describe());
                }
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// An event that describes itself and its handlers for the event tree.
    /// </summary>
    internal interface IDescribedEvent
    {
        string Describe();
    }
}
