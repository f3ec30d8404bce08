using System.ComponentModel;

namespace System
{
    /// <summary>
    /// Raises events through their handler delegate. A handler without subscribers is null, so
    /// every method accepts a null handler and then does nothing.
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            handler?.Invoke(sender, e ?? EventArgs.Empty);
        }

        public static void Raise<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs e)
        {
            handler?.Invoke(sender, e);
        }

        /// <summary>
        /// Wraps the value in <see cref="EventArgs{T}"/> and raises the event with it.
        /// </summary>
        public static void Raise<T>(this EventHandler<EventArgs<T>> handler, object sender, T value)
        {
            handler?.Invoke(sender, new EventArgs<T>(value));
        }

        public static void Raise(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        public static void Raise(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            handler?.Invoke(sender, e);
        }
    }
}
