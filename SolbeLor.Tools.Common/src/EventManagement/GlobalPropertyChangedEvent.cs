using System.ComponentModel;

namespace SolbeLor.Tools.Common.EventManagement
{
    /// <summary>
    /// A property change notification whose handlers run in order of priority. Owners raise it
    /// before their ordinary PropertyChanged event and pass its result on to that event.
    /// </summary>
    public class GlobalPropertyChangedEvent : GlobalEvent<PropertyChangedEventArgs>
    {
        /// <param name="manager">The manager that lists the event; none when null.</param>
        public GlobalPropertyChangedEvent(object owner, string name, GlobalEventManager manager = null)
            : base(owner, name, manager)
        {
        }

        /// <summary>
        /// Raises the change of <paramref name="propertyName"/> and returns its event arguments.
        /// </summary>
        public PropertyChangedEventArgs Raise(object sender, string propertyName)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            Raise(sender, args);
            return args;
        }
    }

    /// <summary>
    /// A handler of a <see cref="GlobalPropertyChangedEvent"/>.
    /// </summary>
    public class GlobalPropertyChangedEventHandler : GlobalEventHandler<PropertyChangedEventArgs>
    {
        public GlobalPropertyChangedEventHandler(object owner, System.Action<object, PropertyChangedEventArgs> handler,
            int priority = DefaultPriority, bool synchronized = false)
            : base(owner, handler, priority, synchronized)
        {
        }
    }
}
