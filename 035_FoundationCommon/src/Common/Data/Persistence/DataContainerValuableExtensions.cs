using System;
using System.Runtime.Serialization;
using Foundation.Annotations;
using Foundation.Common.Serialization;

namespace Foundation.Common.Data.Persistence
{
    public static class DataContainerValuableExtensions
    {
        /// <summary>
        /// Stores <paramref name="value"/> under <paramref name="key"/>.
        /// </summary>
        /// <exception cref="DataAccessException">The container cannot write.</exception>
        public static void Write<T>([NotNull] this IDataContainer container, string key, T value)
        {
            Check.NotNull(container, nameof(container));

            if (!container.TryWrite(key, value))
            {
                throw new DataAccessException($"Failed to write '{key}'.");
            }
        }

        /// <summary>
        /// A valuable stored under <paramref name="key"/> as the JSON of its data contract: it starts
        /// with the stored value, or <paramref name="defaultValue"/> when none is stored or it cannot
        /// be read, and each change is stored.
        /// </summary>
        [NotNull]
        public static Valuable<T> CreateDataContractValuable<T>([NotNull] this IDataContainer container, string key, T defaultValue)
        {
            Check.NotNull(container, nameof(container));

            var value = defaultValue;
            if (container.TryRead(key, out string json) && !string.IsNullOrEmpty(json))
            {
                try
                {
                    value = ObjectFormatter.FromJson<T>(json);
                }
                catch (SerializationException)
                {
                    value = defaultValue;
                }
            }

            var valuable = Valuable.Create(value);
            valuable.ValueChanged += (sender, args) => container.TryWrite(key, ObjectFormatter.FormatToJson(args.Value));
            return valuable;
        }
    }
}
