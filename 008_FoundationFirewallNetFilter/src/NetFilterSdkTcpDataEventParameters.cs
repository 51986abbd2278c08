/*
 * Describes one TCP data event. The raw native buffer and its length are kept as given, and a
 * managed copy is made only if Data is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Foundation.Firewall.Events;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkTcpDataEventParameters : ConnectionIdEventParameters, ITcpDataEventParameters
    {
        private readonly Lazy<IReadOnlyCollection<byte>> _lazyData;

        public NetFilterSdkTcpDataEventParameters(ulong id, IntPtr buffer, int length) : base(id)
        {
            Buffer = buffer;
            Length = length;
            // Pass is the default, so the action stays Pass unless a subscriber changes it.
            Action = PacketAction.Pass;
            // The copy is taken on the first read of Data, so the pointer must still be valid at
            // that time; a length of 0 yields an empty array.
            _lazyData = new Lazy<IReadOnlyCollection<byte>>(() =>
            {
                byte[] data = new byte[length];
                Marshal.Copy(buffer, data, 0, length);
                return data;
            });
        }

        internal IntPtr Buffer { get; }
        internal int Length { get; }
        public IReadOnlyCollection<byte> Data => _lazyData.Value;
        public PacketAction Action { get; set; }
    }
}
