using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Foundation.Common.Data;

namespace Foundation.Common.Security.Instance
{
    /// <summary>
    /// The instance (device) id: a hash of this machine's name salted with the product's key, in the
    /// algorithm version recorded for the installation.
    /// </summary>
    public static class InstanceIdFactory
    {
        /// <param name="key">The product's salt.</param>
        /// <param name="versionProvider">The recorded algorithm version: 0 is SHA-1, any other SHA-256.</param>
        /// <param name="cached">Whether the id is computed once, or on every read.</param>
        public static IValueProvider<string> CreateValueProvider(string key, IValueProvider<byte> versionProvider, bool cached)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (versionProvider == null)
                throw new ArgumentNullException(nameof(versionProvider));

            return new InstanceIdProvider(key, versionProvider, cached);
        }

        private sealed class InstanceIdProvider : IValueProvider<string>
        {
            private readonly string _key;
            private readonly IValueProvider<byte> _versionProvider;
            private readonly bool _cached;
            private string _value;

            public InstanceIdProvider(string key, IValueProvider<byte> versionProvider, bool cached)
            {
                _key = key;
                _versionProvider = versionProvider;
                _cached = cached;
            }

            public string Value
            {
                get
                {
                    if (_cached && _value != null)
                        return _value;

                    return _value = Compute();
                }
            }

            private string Compute()
            {
                byte[] data = Encoding.UTF8.GetBytes(_key + Environment.MachineName.ToUpperInvariant());
                using (HashAlgorithm algorithm = _versionProvider.Value == 0 ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
                {
                    var builder = new StringBuilder();
                    foreach (byte b in algorithm.ComputeHash(data))
                        builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                    return builder.ToString();
                }
            }
        }
    }
}
