using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Rpc.Subscription;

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
