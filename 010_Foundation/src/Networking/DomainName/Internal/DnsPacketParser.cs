/*
 * Parses the bytes of a DNS response into the names asked for A or AAAA records and the IPv4 or
 * IPv6 addresses in its answers. Reading goes through DnsResponsePointer, an immutable ref struct
 * cursor: every read returns a new cursor, and building one outside the data throws. Names follow
 * compression pointers by re-reading an earlier part of the packet. Packets that are not
 * standard-query responses, lack questions or answers, or hold an unsupported answer type yield
 * DnsResponse.Empty. Any exception while parsing is rethrown as InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;

namespace Foundation.Networking.DomainName.Internal
{
    internal sealed partial class DnsPacketParser : IDnsPacketParser
    {
        public DnsResponse ParseResponse(ReadOnlySpan<byte> data)
        {
            try
            {
                // The 12-byte header holds the ID, the flags, then the question, answer, authority
                // and additional counts; the ID is skipped unread.
                var pointer = new DnsResponsePointer(data, 0)
                    .Advance(2 /* Id */);

                pointer = pointer
                    .ReadUInt16(out var control);

                pointer = pointer
                    .ReadUInt16(out var questionCount);

                pointer = pointer
                    .ReadUInt16(out var answerCount);

                // From here on, afterHeaderPointer marks the start of the next unread record and
                // moves forward after each question and answer.
                var afterHeaderPointer = pointer
                    .Advance(4 /* Authority record count, Additional record count */);

                if (!IsASimpleResponse(control))
                {
                    return DnsResponse.Empty;
                }

                // A zero in either count returns Empty, even when the other count is nonzero.
                if (questionCount == 0 || answerCount == 0)
                {
                    return DnsResponse.Empty;
                }

                // Each question is a name, a 2-byte type and a 2-byte class. Every question
                // advances the cursor, but only A or AAAA questions in class Internet are kept.
                var questions = new List<string>(questionCount);
                for (var index = 0; index < questionCount; index++)
                {
                    pointer = afterHeaderPointer
                        .ReadDomain(out var domain);

                    pointer = pointer
                        .ReadUInt16(out var type);

                    afterHeaderPointer = pointer
                        .ReadUInt16(out var clazz);

                    if (IsAHostAddressRecord(type) && IsAInternetRecord(clazz))
                    {
                        questions.Add(domain);
                    }
                }

                // Each answer is a name, type, class, 4-byte time to live, 2-byte data length,
                // then that many data bytes.
                var answers = new List<DnsAnswer>(answerCount);
                for (var index = 0; index < answerCount; index++)
                {
                    pointer = afterHeaderPointer
                        .ReadDomain(out var domain);

                    pointer = pointer
                        .ReadUInt16(out var type);

                    pointer = pointer
                        .ReadUInt16(out var clazz);

                    pointer = pointer.Advance(
                        2 /* Time to leave higher part */ +
                        2 /* Time to leave lower part */);


                    pointer = pointer
                        .ReadUInt16(out var size);

                    byte[] address = null;
                    switch (type)
                    {
                        // An A record reads its 4 address bytes, then skips the rest of the
                        // declared length. With size 4 the skip is 0 and the cursor lands on the
                        // next record.
                        case (ushort) DnsRecordType.A:
                            pointer = pointer
                                .ReadArray(4, out address);

                            afterHeaderPointer = pointer
                                .Advance(size - 4 /* Length of 4 bytes */);

                            break;

                        case (ushort) DnsRecordType.AAAA:
                            pointer = pointer
                                .ReadArray(16, out address);

                            afterHeaderPointer = pointer
                                .Advance(size - 16 /* Length of 16 bytes */);

                            break;

                        // These types are skipped whole, using the declared data length, and add
                        // no answer.
                        case (ushort) DnsRecordType.Ptr:
                        case (ushort) DnsRecordType.Txt:
                        case (ushort) DnsRecordType.Srv:
                            afterHeaderPointer = pointer
                                .Advance(size);

                            break;

                        // Any other type, such as CNAME (5), ends parsing with Empty and drops
                        // answers already gathered.
                        default:
                            return DnsResponse.Empty;
                    }

                    // Only A and AAAA set address, so skipped records add nothing.
                    if (address != null)
                    {
                        var answerAddress = new IPAddress(address);
                        answers.Add(new DnsAnswer(domain, answerAddress));
                    }
                }

                return new DnsResponse(questions, answers);
            }
            catch (Exception e)
            {
                throw new InvalidDataException("Failed to parse DNS response", e);
            }
        }

        private static bool IsASimpleResponse(ushort control)
        {
            // NOTE: The operation is written like so because when QR = false it's
            // a query and when QR = true it's a response.
            // And also because only first 5 bits are important.
            const int isSimpleResponseMask = 0b__10000;
            // Example: flags 0x8180 shift to 0b10000 and the XOR gives 0, so the packet is a
            // response. A query with flags 0x0100 shifts to 0, the XOR gives 16, and it is
            // rejected. Any nonzero opcode also fails.
            return (control >> 11 ^ isSimpleResponseMask) == 0;
        }

        private static bool IsAHostAddressRecord(ushort recordType)
        {
            return recordType == (int)DnsRecordType.A ||
                   recordType == (int)DnsRecordType.AAAA;
        }

        private static bool IsAInternetRecord(ushort recordClass)
        {
            return recordClass == 1 /* Internet */;
        }

        private readonly ref partial struct DnsResponsePointer
        {
            /// <summary>
            /// Cursors made for a compression jump hold data cut off at the jump's position, so
            /// their reads can't reach that position or anything after it.
            /// </summary>
            private readonly ReadOnlySpan<byte> _data;
            private readonly int _offset;

            /// <summary>
            /// An offset equal to the data length is allowed as the end position; anything past it
            /// throws, which is how Advance beyond the data fails.
            /// </summary>
            public DnsResponsePointer(ReadOnlySpan<byte> data, int offset)
            {
                if (offset < 0 || offset > data.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(offset), offset, "Offset points outside of response data.");
                }

                _data = data;
                _offset = offset;
            }

            public DnsResponsePointer Advance(int relativeOffset)
            {
                return new DnsResponsePointer(_data, _offset + relativeOffset);
            }

            /// <summary>
            /// Reads labels until a zero length or a compression pointer ends the name, then joins
            /// the non-empty ones with dots. Example: 3 'a' 'b' 'c' 2 'd' 'e' 0 gives the chunks
            /// "abc", "de" and "", and the name "abc.de". The returned cursor sits just after the
            /// terminator.
            /// </summary>
            public DnsResponsePointer ReadDomain(out string domain)
            {
                var chunks = new List<string>();

                var pointer = this;
                while (true)
                {
                    pointer = pointer
                        .ReadChunk(out var chunk, out var final);

                    chunks.Add(chunk);
                    if (final)
                    {
                        break;
                    }
                }

                domain = string.Join(".", chunks.Where(x => x.Length > 0));
                return pointer;
            }

            /// <summary>
            /// Returns one label and whether it ends the name. A compression pointer returns the
            /// whole pointed-to name as one chunk and ends the name.
            /// </summary>
            private DnsResponsePointer ReadChunk(out string chunk, out bool final)
            {
                var afterLengthPointer = ReadByte(out var length);

                if (length == 0)
                {
                    chunk = string.Empty;
                    final = true;

                    return afterLengthPointer;
                }

                // A length byte with both top bits set starts a 2-byte pointer whose low 14 bits
                // give an offset from the packet start. Example: 0xC0 0x0C gives (0 << 8) | 12 =
                // 12, the first byte after the header.
                const int pointerBitMask = 0b11000000;
                if ((length & pointerBitMask) == pointerBitMask)
                {
                    const int higherByteMask = ~pointerBitMask;
                    var lastLengthMaskApplied = length & higherByteMask;

                    var pointer = afterLengthPointer.ReadByte(out var lowerByte);
                    var offset = (lastLengthMaskApplied << 8) | lowerByte;

                    // Only strictly earlier targets are accepted, and the data is sliced to end
                    // here. Each jump therefore shrinks the readable range, so a chain of pointers
                    // can't loop forever.
                    if (offset >= _offset)
                    {
                        throw new InvalidDataException("Compression pointer does not point to an earlier part of response data.");
                    }

                    var newResponsePointer = new DnsResponsePointer(_data.Slice(0, _offset), offset);
                    // The cursor from the nested read is discarded: a pointer always ends the
                    // name, so reading resumes two bytes after it.
                    newResponsePointer.ReadDomain(out chunk);

                    final = true;
                    return pointer;
                }

                final = false;
                // An ordinary label: the length byte is followed by that many bytes of text.
                return afterLengthPointer.ReadString(length, out chunk);
            }
        }

        /// <summary>
        /// The values are the DNS record type codes matched against the 2-byte type fields.
        /// </summary>
        private enum DnsRecordType : ushort
        {
            A = 1,        // Host Address [RFC 1035]
            Ptr = 12,     // A Domain Name Pointer [RFC 1035]
            Txt = 16,     // Text strings [RFC 1035]
            AAAA = 28,    // IPv6 Address [RFC 3596]
            Srv = 33,     // Server Selection [RFC 2782]
        }
    }
}
