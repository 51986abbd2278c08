using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// Converts between IP end points and Windows socket addresses (sockaddr_in: family, port in
    /// network order, address; sockaddr_in6: family, port, flow info, address, scope id).
    /// </summary>
    public static class SocketAddressExtensions
    {
        private const int SocketAddressV4Length = 16;
        private const int SocketAddressV6Length = 28;

        /// <exception cref="ArgumentException">The bytes hold no IPv4 or IPv6 socket address.</exception>
        public static IPEndPoint CreateFromBytes(this byte[] socketAddress)
        {
            if (socketAddress == null || socketAddress.Length < 2)
            {
                throw new ArgumentException("No socket address.", nameof(socketAddress));
            }

            var family = (AddressFamily)BitConverter.ToUInt16(socketAddress, 0);
            var port = (socketAddress[2] << 8) | socketAddress[3];
            switch (family)
            {
                case AddressFamily.InterNetwork when socketAddress.Length >= SocketAddressV4Length:
                    return new IPEndPoint(new IPAddress(Slice(socketAddress, 4, 4)), port);
                case AddressFamily.InterNetworkV6 when socketAddress.Length >= SocketAddressV6Length:
                    return new IPEndPoint(new IPAddress(Slice(socketAddress, 8, 16), BitConverter.ToUInt32(socketAddress, 24)), port);
                default:
                    throw new ArgumentException($"No IP socket address (family {family}, {socketAddress.Length} bytes).", nameof(socketAddress));
            }
        }

        /// <summary>
        /// Reads the socket address that <paramref name="socketAddress"/> points to.
        /// </summary>
        public static IPEndPoint CreateFromIntPtr(this IntPtr socketAddress)
        {
            var family = (AddressFamily)(ushort)Marshal.ReadInt16(socketAddress);
            var bytes = new byte[family == AddressFamily.InterNetworkV6 ? SocketAddressV6Length : SocketAddressV4Length];
            Marshal.Copy(socketAddress, bytes, 0, bytes.Length);
            return bytes.CreateFromBytes();
        }

        public static byte[] ToBytes(this IPEndPoint endPoint)
        {
            var address = endPoint.Address.GetAddressBytes();
            var isV6 = endPoint.AddressFamily == AddressFamily.InterNetworkV6;
            var bytes = new byte[isV6 ? SocketAddressV6Length : SocketAddressV4Length];
            BitConverter.GetBytes((ushort)endPoint.AddressFamily).CopyTo(bytes, 0);
            bytes[2] = (byte)(endPoint.Port >> 8);
            bytes[3] = (byte)endPoint.Port;
            if (isV6)
            {
                address.CopyTo(bytes, 8);
                BitConverter.GetBytes((uint)endPoint.Address.ScopeId).CopyTo(bytes, 24);
            }
            else
            {
                address.CopyTo(bytes, 4);
            }

            return bytes;
        }

        private static byte[] Slice(byte[] bytes, int offset, int length)
        {
            var slice = new byte[length];
            Array.Copy(bytes, offset, slice, 0, length);
            return slice;
        }
    }
}
