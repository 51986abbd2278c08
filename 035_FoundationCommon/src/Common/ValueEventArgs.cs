using System;

namespace Foundation.Common
{
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public static class ValueEventArgs
    {
        public static ValueEventArgs<T> Create<T>(T value) => new ValueEventArgs<T>(value);
    }
}
