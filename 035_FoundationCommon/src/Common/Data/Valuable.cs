using System;
using System.Collections.Generic;
using Foundation.Annotations;

namespace Foundation.Common.Data
{
    /// <summary>
    /// A value provider whose value can be set; ValueChanged reports each real change.
    /// </summary>
    public interface IValuable<T> : IValueProvider<T>
    {
        new T Value { get; set; }

        event EventHandler<ValueEventArgs<T>> ValueChanged;
    }

    /// <summary>
    /// Holds a value; setting an equal value raises nothing.
    /// </summary>
    public class Valuable<T> : IValuable<T>
    {
        private readonly object _lock = new object();
        private T _value;

        public Valuable(T value)
        {
            _value = value;
        }

        public event EventHandler<ValueEventArgs<T>> ValueChanged;

        public T Value
        {
            get
            {
                lock (_lock)
                {
                    return _value;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (EqualityComparer<T>.Default.Equals(_value, value))
                    {
                        return;
                    }

                    _value = value;
                }

                ValueChanged.SafeInvoke(this, new ValueEventArgs<T>(value));
            }
        }
    }

    public static class Valuable
    {
        public static Valuable<T> Create<T>(T value) => new Valuable<T>(value);
    }

    public static class ValueProviderExtensions
    {
        /// <summary>
        /// Subscribes <paramref name="handler"/> when the provider reports changes; the unsubscriber
        /// is null when it does not.
        /// </summary>
        public static bool TryObserveValueChanged<T>(this IValueProvider<T> provider, EventHandler<ValueEventArgs<T>> handler, out IDisposable unsubscriber)
        {
            Check.NotNull(provider, nameof(provider));
            Check.NotNull(handler, nameof(handler));

            if (provider is IValuable<T> valuable)
            {
                unsubscriber = Disposable.CreateFactory(() => valuable.ValueChanged += handler, () => valuable.ValueChanged -= handler)();
                return true;
            }

            unsubscriber = null;
            return false;
        }
    }
}
