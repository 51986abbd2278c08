using System;
using System.Net;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// A network given by its prefix address and prefix length, e.g. 10.0.0.0/8.
    /// </summary>
    public sealed class IPNetworkPrefix
    {
        public IPNetworkPrefix(IPAddress prefix, byte prefixLength)
        {
            Prefix = prefix ?? throw new ArgumentNullException(nameof(prefix));
            if (prefixLength > prefix.GetAddressBytes().Length * 8)
            {
                throw new ArgumentOutOfRangeException(nameof(prefixLength), prefixLength, "Prefix length exceeds the address size.");
            }

            PrefixLength = prefixLength;
        }

        public IPAddress Prefix { get; }

        public byte PrefixLength { get; }

        public override string ToString() => $"{Prefix}/{PrefixLength}";
    }
}
