using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Foundation.Annotations;
using Newtonsoft.Json;

namespace Foundation.Common.Data.Persistence
{
    public static class DataContainerExtensions
    {
        /// <summary>
        /// Reads a value stored by <see cref="TryWriteSecure"/>; false when it is missing or cannot
        /// be unprotected.
        /// </summary>
        public static bool TryReadSecure([NotNull] this IDataContainer container, string key, out string value)
        {
            Check.NotNull(container, nameof(container));

            value = null;
            if (!container.TryRead(key, out byte[] protectedBytes) || protectedBytes == null)
            {
                return false;
            }

            try
            {
                value = Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser));
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the text protected for the current user, so only that user can read it back.
        /// </summary>
        public static bool TryWriteSecure([NotNull] this IDataContainer container, string key, [NotNull] string value)
        {
            Check.NotNull(container, nameof(container));
            Check.NotNull(value, nameof(value));

            var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return container.TryWrite(key, protectedBytes);
        }

        /// <summary>
        /// A valuable kept protected under <paramref name="key"/>: it starts with the stored value,
        /// or <paramref name="defaultValue"/> when none is stored, and each change is stored.
        /// </summary>
        [NotNull]
        public static Valuable<T> CreateSecureValuable<T>([NotNull] this IDataContainer container, string key, T defaultValue)
        {
            Check.NotNull(container, nameof(container));

            var value = defaultValue;
            if (container.TryReadSecure(key, out var json))
            {
                try
                {
                    value = JsonConvert.DeserializeObject<T>(json);
                }
                catch (JsonException)
                {
                    value = defaultValue;
                }
            }

            var valuable = Valuable.Create(value);
            valuable.ValueChanged += (sender, args) => container.TryWriteSecure(key, JsonConvert.SerializeObject(args.Value));
            return valuable;
        }

        /// <summary>
        /// Reads the value stored under <paramref name="key"/> as <typeparamref name="T"/>; false when
        /// it is missing or cannot be converted.
        /// </summary>
        public static bool TryRead<T>([NotNull] this IDataContainer container, string key, out T value) => container.TryRead(key, out value);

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
    }
}
