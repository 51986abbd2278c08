/*
 * Describes one UDP datagram event, decoding the remote endpoint and wrapping the data buffer at
 * construction rather than lazily. Action starts as Pass, so it stays Pass unless a subscriber
 * changes it.
 */
using System;
using System.Net;
using Foundation.Common.Networking;
using Foundation.Extensions;
using Foundation.Firewall.Events;

namespace Foundation.Firewall.NetFilter
{

    internal sealed class NetFilterSdkUdpDataEventParameters : ConnectionIdEventParameters, IUdpDataEventParameters
    {
        public NetFilterSdkUdpDataEventParameters(ulong id, IntPtr remoteAddress, IntPtr buffer, int length) : base(id)
        {
            Action = PacketAction.Pass;
            RemoteEndPoint = remoteAddress.CreateFromIntPtr();
            Data = buffer.ToReadOnlyMemory(length);
        }

        public IPEndPoint RemoteEndPoint { get; }
        public ReadOnlyMemory<byte> Data { get; }
        public PacketAction Action { get; set; }
    }
}
