using System;
using Foundation.Annotations;

namespace Foundation.Common.Data
{
    /// <summary>
    /// Gives the value of whichever provider is its current source; the source can be switched.
    /// </summary>
    public sealed class ValueProviderSwitch<T> : IValueProvider<T>, IDisposable
    {
        private volatile IValueProvider<T> _source;

        public ValueProviderSwitch([NotNull] IValueProvider<T> source)
        {
            _source = Check.NotNull(source, nameof(source));
        }

        [NotNull]
        public IValueProvider<T> Source
        {
            get => _source;
            set => _source = Check.NotNull(value, nameof(value));
        }

        /// <exception cref="ObjectDisposedException">The switch was disposed.</exception>
        public T Value => (_source ?? throw new ObjectDisposedException(nameof(ValueProviderSwitch<T>))).Value;

        /// <summary>
        /// Lets go of the source.
        /// </summary>
        public void Dispose()
        {
            _source = null;
        }
    }
}
