using System;
using System.Globalization;
using Microsoft.Win32;

namespace Foundation.Common.Data.Persistence.Registry
{
    internal sealed class RegistryDataContainer : IRegistryDataContainer
    {
        private readonly RegistryKey _key;

        /// <param name="key">The opened key, or null for a missing key that reads nothing.</param>
        public RegistryDataContainer(RegistryKey key)
        {
            _key = key;
        }

        public bool TryRead<T>(string key, out T value)
        {
            value = default;

            var raw = _key?.GetValue(key);
            if (raw == null)
            {
                return false;
            }

            if (raw is T typed)
            {
                value = typed;
                return true;
            }

            try
            {
                value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception exception) when (exception is InvalidCastException || exception is FormatException || exception is OverflowException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _key?.Dispose();
        }
    }
}
