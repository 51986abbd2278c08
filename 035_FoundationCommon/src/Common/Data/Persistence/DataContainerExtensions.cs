using System;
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
    }
}
