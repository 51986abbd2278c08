namespace Foundation.Common
{
    /// <summary>
    /// A value change: the new value (Value) and the one it replaced (OldValue).
    /// </summary>
    public class ValueChangedEventArgs<T> : ValueEventArgs<T>
    {
        public ValueChangedEventArgs(T oldValue, T value)
            : base(value)
        {
            OldValue = oldValue;
        }

        public T OldValue { get; }
    }
}
