using System;

namespace System
{
    /// <summary>
    /// Event arguments carrying a single value. Stands beside <see cref="EventArgs{T, TEnum}"/>,
    /// which adds an enumeration tag to the value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
