using System;
using System.Buffers.Binary;
using System.Text;

namespace Foundation.Networking.DomainName.Internal
{
    internal sealed partial class DnsPacketParser
    {
        /// <summary>
        /// The readers: each reads at the current offset and returns a pointer past what it read.
        /// Reading past the end of the data throws.
        /// </summary>
        private readonly ref partial struct DnsResponsePointer
        {
            /// <summary>
            /// Reads a 16-bit value in network byte order.
            /// </summary>
            public DnsResponsePointer ReadUInt16(out ushort value)
            {
                value = BinaryPrimitives.ReadUInt16BigEndian(_data.Slice(_offset, 2));
                return Advance(2);
            }

            public DnsResponsePointer ReadByte(out byte value)
            {
                value = _data[_offset];
                return Advance(1);
            }

            public DnsResponsePointer ReadArray(int length, out byte[] value)
            {
                value = _data.Slice(_offset, length).ToArray();
                return Advance(length);
            }

            /// <summary>
            /// Reads a label of the given length as ASCII text.
            /// </summary>
            public DnsResponsePointer ReadString(int length, out string value)
            {
                value = Encoding.ASCII.GetString(_data.Slice(_offset, length).ToArray());
                return Advance(length);
            }
        }
    }
}
