using System;
using System.Net;
using Foundation.Annotations;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// A network given by its prefix address and prefix length, e.g. 10.0.0.0/8.
    /// </summary>
    public sealed class IPNetworkPrefix
    {
        public IPNetworkPrefix(IPAddress prefix, byte prefixLength)
        {
            Prefix = Check.NotNull(prefix, nameof(prefix));
            PrefixLength = prefixLength;
        }

        public IPAddress Prefix { get; }

        public byte PrefixLength { get; }

        public override string ToString() => $"{Prefix}/{PrefixLength}";
    }
}
