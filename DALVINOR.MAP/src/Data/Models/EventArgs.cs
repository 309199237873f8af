using System;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// Event data carrying a single value, e.g. the address a web view is loading.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
