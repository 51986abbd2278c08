/*
 * Wraps one native IP packet for event handlers. It keeps the raw buffer pointer, its length and
 * the SDK's packet options. Header size, interface indexes, address family and a read-only flag
 * are all read from those options. The packet bytes are copied into a managed array only when Data
 * is first read. Action starts as Pass, and the SDK event handler reads it after the mediator
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Foundation.Annotations;
using Foundation.Firewall.Events;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkIPEventParameters : IIPEventParameters
    {
        /// <summary>
        /// Lazy defers the copy, so handlers that never read Data cost no allocation. Repeated
        /// reads return the same array.
        /// </summary>
        private readonly Lazy<IReadOnlyCollection<byte>> _lazyData;

        public NetFilterSdkIPEventParameters([NotNull] IntPtr buffer, int length, [NotNull] ref NF_IP_PACKET_OPTIONS options)
        {
            Buffer = buffer;
            Length = length;
            Options = options;
            // Copies exactly length bytes from the native buffer. A length of 0 yields an empty
            // array.
            _lazyData = new Lazy<IReadOnlyCollection<byte>>(() =>
            {
                var bytes = new byte[length];
                Marshal.Copy(buffer, bytes, 0, length);
                return bytes;
            });
            // Pass is the default, so a packet goes on to the SDK's post step unless a handler
            // changes Action.
            Action = PacketAction.Pass;
        }

        public AddressFamily AddressFamily => (AddressFamily)Options.ip_family;

        public int HeaderSize => (int)Options.ipHeaderSize;

        public int CompartmentId => (int)Options.compartmentId;

        public int InterfaceIndex => (int)Options.interfaceIndex;

        public int SubInterfaceIndex => (int)Options.subInterfaceIndex;

        /// <summary>
        /// Only bit 0 of the flags is tested. A flags value of 3, for example, reads as read-only.
        /// </summary>
        public bool IsReadOnly => (Options.flags & 0x1U) == 1;

        public IReadOnlyCollection<byte> Data => _lazyData.Value;

        public PacketAction Action { get; set; }

        internal IntPtr Buffer { get; }

        internal int Length { get; }

        internal NF_IP_PACKET_OPTIONS Options { get; }
    }
}
