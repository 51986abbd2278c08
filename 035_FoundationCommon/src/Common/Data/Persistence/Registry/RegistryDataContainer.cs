using System;
using System.Globalization;
using System.IO;
using System.Security;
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

        public bool TryWrite<T>(string key, T value)
        {
            try
            {
                _key?.SetValue(key, value);
                return _key != null;
            }
            catch (Exception exception) when (exception is UnauthorizedAccessException || exception is SecurityException || exception is IOException)
            {
                return false;
            }
        }

        public IDataContainer Open(string name)
        {
            return new RegistryDataContainer(_key?.CreateSubKey(name));
        }

        public void Dispose()
        {
            _key?.Dispose();
        }
    }
}
