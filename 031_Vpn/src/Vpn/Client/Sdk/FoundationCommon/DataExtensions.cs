using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Rpc.Subscription;
using Newtonsoft.Json;

namespace Vpn.Client.Sdk
{
    /// <summary>
    /// The members of Foundation.Common's data types that this assembly calls and Foundation.Common
    /// lacks.
    /// </summary>
    internal static class DataExtensions
    {
        /// <summary>
        /// Opens the key like Open; when the key cannot be opened (access denied, I/O), a container
        /// that reads and writes nothing.
        /// </summary>
        public static IRegistryDataContainer SafeOpen([NotNull] this IRegistryDataContainerFactory factory, string name, bool readOnly)
        {
            return factory.TryOpen(name, readOnly, out var container) ? container : EmptyDataContainer.Instance;
        }

        /// <summary>
        /// Opens the key like Open; false when it cannot be opened (access denied, I/O).
        /// </summary>
        public static bool TryOpen([NotNull] this IRegistryDataContainerFactory factory, string name, bool readOnly, out IRegistryDataContainer container)
        {
            Check.NotNull(factory, nameof(factory));

            try
            {
                container = factory.Open(name, readOnly);
                return true;
            }
            catch (Exception exception) when (exception is UnauthorizedAccessException || exception is SecurityException || exception is IOException)
            {
                container = null;
                return false;
            }
        }

        /// <summary>
        /// Stores a value of any type: an enumeration as its number, anything else as it is.
        /// </summary>
        public static bool TryWriteAny([NotNull] this IDataContainer container, string key, object value)
        {
            Check.NotNull(container, nameof(container));

            return container.TryWrite(key, value is Enum
                ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture)
                : value);
        }

        /// <summary>
        /// A valuable kept under <paramref name="key"/>: it starts with the stored value, or
        /// <paramref name="defaultValue"/> when none is stored, and each change that
        /// <paramref name="comparer"/> (by default the type's equality) tells from the value stored
        /// last is stored. Strings, numbers and enumerations are stored as they are, other types as JSON.
        /// </summary>
        [NotNull]
        public static Valuable<T> CreateValuable<T>([NotNull] this IDataContainer container, string key, T defaultValue,
            IEqualityComparer<T> comparer = null)
        {
            Check.NotNull(container, nameof(container));

            comparer = comparer ?? EqualityComparer<T>.Default;
            var stored = TryReadValue(container, key, out T value) ? value : defaultValue;
            var valuable = Valuable.Create(stored);
            var sync = new object();
            valuable.ValueChanged += (sender, args) =>
            {
                lock (sync)
                {
                    if (comparer.Equals(stored, args.Value))
                    {
                        return;
                    }

                    stored = args.Value;
                    WriteValue(container, key, args.Value);
                }
            };

            return valuable;
        }

        /// <summary>
        /// Sets the value when the provider is a valuable; false when it cannot be set.
        /// </summary>
        public static bool TrySetValue<T>([NotNull] this IValueProvider<T> provider, T value)
        {
            Check.NotNull(provider, nameof(provider));

            if (!provider.TryGetValuable(out var valuable))
            {
                return false;
            }

            valuable.Value = value;
            return true;
        }

        extension(SubscriptionStatus)
        {
            /// <summary>
            /// The status before the backend has told any: anonymous, with no package.
            /// </summary>
            public static SubscriptionStatus Undefined => new SubscriptionStatus { IsAnonymous = true };

            /// <summary>
            /// Two statuses are equal when their data contracts serialize alike.
            /// </summary>
            public static IEqualityComparer<SubscriptionStatus> DataContractComparer => DataContractComparer<SubscriptionStatus>.Instance;
        }

        private static bool IsStoredAsIs(Type type) => type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal);

        private static bool TryReadValue<T>(IDataContainer container, string key, out T value)
        {
            if (IsStoredAsIs(typeof(T)))
            {
                if (typeof(T).IsEnum)
                {
                    var read = container.TryRead(key, out long number);
                    value = read ? (T)Enum.ToObject(typeof(T), number) : default;
                    return read;
                }

                return container.TryRead(key, out value);
            }

            value = default;
            if (!container.TryRead(key, out string json) || json == null)
            {
                return false;
            }

            try
            {
                value = JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static void WriteValue<T>(IDataContainer container, string key, T value)
        {
            if (IsStoredAsIs(typeof(T)))
            {
                container.TryWriteAny(key, value);
            }
            else
            {
                container.TryWrite(key, JsonConvert.SerializeObject(value));
            }
        }

        private sealed class DataContractComparer<T> : IEqualityComparer<T>
        {
            public static readonly DataContractComparer<T> Instance = new DataContractComparer<T>();

            private readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(T));

            public bool Equals(T x, T y) => ReferenceEquals(x, y) || x != null && y != null && Serialize(x) == Serialize(y);

            public int GetHashCode(T obj) => obj == null ? 0 : StringComparer.Ordinal.GetHashCode(Serialize(obj));

            private string Serialize(T value)
            {
                using (var stream = new MemoryStream())
                {
                    _serializer.WriteObject(stream, value);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// A container of a key that could not be opened.
        /// </summary>
        private sealed class EmptyDataContainer : IRegistryDataContainer
        {
            public static readonly EmptyDataContainer Instance = new EmptyDataContainer();

            public bool TryRead<T>(string key, out T value)
            {
                value = default;
                return false;
            }

            public bool TryWrite<T>(string key, T value) => false;

            public IDataContainer Open(string name) => this;

            public void Dispose()
            {
            }
        }
    }

    internal static class SubscriptionConfigurationExtensions
    {
        extension(SubscriptionConfiguration)
        {
            /// <summary>
            /// The configuration before the backend has told any: no products.
            /// </summary>
            public static SubscriptionConfiguration Undefined => new SubscriptionConfiguration();
        }
    }
}
