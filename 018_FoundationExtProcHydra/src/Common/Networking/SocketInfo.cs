using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// A socket's protocol and its two end points; equal when all three are equal.
    /// </summary>
    public sealed class SocketInfo : IEquatable<SocketInfo>
    {
        public SocketInfo(IPEndPoint localAddress, IPEndPoint remoteAddress, ProtocolType protocolType)
        {
            LocalAddress = localAddress ?? throw new ArgumentNullException(nameof(localAddress));
            RemoteAddress = remoteAddress ?? throw new ArgumentNullException(nameof(remoteAddress));
            ProtocolType = protocolType;
        }

        public IPEndPoint LocalAddress { get; }

        public IPEndPoint RemoteAddress { get; }

        public ProtocolType ProtocolType { get; }

        public void Deconstruct(out IPEndPoint localAddress, out IPEndPoint remoteAddress, out ProtocolType protocolType)
        {
            localAddress = LocalAddress;
            remoteAddress = RemoteAddress;
            protocolType = ProtocolType;
        }

        public bool Equals(SocketInfo other)
        {
            return other != null && LocalAddress.Equals(other.LocalAddress) && RemoteAddress.Equals(other.RemoteAddress) && ProtocolType == other.ProtocolType;
        }

        public override bool Equals(object obj) => Equals(obj as SocketInfo);

        public override int GetHashCode()
        {
            unchecked
            {
                return (((LocalAddress.GetHashCode() * 397) ^ RemoteAddress.GetHashCode()) * 397) ^ (int) ProtocolType;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1} --> {2}", ProtocolType, LocalAddress, RemoteAddress);
        }
    }
}
