using System;
using Foundation.Annotations;

namespace Foundation.Common.Data
{
    /// <summary>
    /// A value provider that reports each change of its value.
    /// </summary>
    public interface IValueChangedProvider<T> : IValueProvider<T>
    {
        event EventHandler<ValueEventArgs<T>> ValueChanged;
    }

    public static class ValueChangedProviderExtensions
    {
        /// <summary>
        /// The provider with its changes reported: a provider that reports changes itself passes
        /// them on; any other one never changes, so its view raises nothing.
        /// </summary>
        [NotNull]
        public static IValueChangedProvider<T> WithChangeNotification<T>([NotNull] this IValueProvider<T> provider)
        {
            Check.NotNull(provider, nameof(provider));

            return provider as IValueChangedProvider<T> ?? new ChangeNotifyingView<T>(provider);
        }

        /// <summary>
        /// A view of the provider that cannot set its value.
        /// </summary>
        [NotNull]
        public static IValueChangedProvider<T> AsReadOnly<T>([NotNull] this IValuable<T> valuable)
        {
            return new ChangeNotifyingView<T>(Check.NotNull(valuable, nameof(valuable)));
        }

        private sealed class ChangeNotifyingView<T> : IValueChangedProvider<T>
        {
            private readonly IValueProvider<T> _provider;

            public ChangeNotifyingView(IValueProvider<T> provider)
            {
                _provider = provider;
            }

            public event EventHandler<ValueEventArgs<T>> ValueChanged
            {
                add
                {
                    if (_provider is IValuable<T> valuable)
                    {
                        valuable.ValueChanged += value;
                    }
                }
                remove
                {
                    if (_provider is IValuable<T> valuable)
                    {
                        valuable.ValueChanged -= value;
                    }
                }
            }

            public T Value => _provider.Value;
        }
    }
}
