using System;

namespace SolbeLor.Tools.Common.EventManagement
{
    /// <summary>
    /// Arguments of a change from one value to another.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
