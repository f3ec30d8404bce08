/*
 * Generic event arguments that pair a value with an enum kind, and a handler that receives only
 * the arguments.
 */
using System;

namespace System
{
    public class EventArgs<T, TEnum> : EventArgs
    {
        public EventArgs(T value, TEnum type)
        {
            // The enum requirement is checked at run time; EventArgs<string, int> throws here.
            if (!typeof(TEnum).IsEnum)
                throw new ArgumentException("Need to be of type enumeration.");

            Value = value;
            ValueType = type;
        }

        public T Value { get; private set; }

        public TEnum ValueType { get; private set; }
    }

    [Serializable]
    public delegate void EventHandlerLight<TEventArgs>(TEventArgs e)
        where TEventArgs : EventArgs;
}
