using System;
using Foundation.Annotations;

namespace Foundation.Common.Data
{
    public static class ValueProvider
    {
        /// <summary>
        /// A provider of a fixed value.
        /// </summary>
        public static IValueProvider<T> Create<T>(T value) => new FixedValueProvider<T>(value);

        /// <summary>
        /// A provider that asks <paramref name="getValue"/> on each read.
        /// </summary>
        public static IValueProvider<T> Create<T>([NotNull] Func<T> getValue) => new FunctionValueProvider<T>(Check.NotNull(getValue, nameof(getValue)));

        /// <summary>
        /// A provider of the first provider's value when it is not null, else of the second's.
        /// </summary>
        public static IValueProvider<T> Coalesce<T>([NotNull] IValueProvider<T> first, [NotNull] IValueProvider<T> second)
            where T : class
        {
            Check.NotNull(first, nameof(first));
            Check.NotNull(second, nameof(second));

            return new FunctionValueProvider<T>(() => first.Value ?? second.Value);
        }

        private sealed class FixedValueProvider<T> : IValueProvider<T>
        {
            public FixedValueProvider(T value)
            {
                Value = value;
            }

            public T Value { get; }
        }

        private sealed class FunctionValueProvider<T> : IValueProvider<T>
        {
            private readonly Func<T> _getValue;

            public FunctionValueProvider(Func<T> getValue)
            {
                _getValue = getValue;
            }

            public T Value => _getValue();
        }
    }
}
