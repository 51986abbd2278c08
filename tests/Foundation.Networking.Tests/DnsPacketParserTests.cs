using System;
using System.IO;
using System.Linq;
using System.Net;
using Foundation.Networking.DomainName;
using Foundation.Networking.DomainName.Internal;
using Xunit;

namespace Foundation.Networking.Tests
{
    public class DnsPacketParserTests
    {
        private static readonly byte[] Header = { 0x12, 0x34, 0x81, 0x80, 0x00, 0x01, 0x00, 0x02, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] Question = { 7, (byte)'e', (byte)'x', (byte)'a', (byte)'m', (byte)'p', (byte)'l', (byte)'e', 3, (byte)'c', (byte)'o', (byte)'m', 0, 0x00, 0x01, 0x00, 0x01 };
        private static readonly byte[] AnswerA = { 0xC0, 0x0C, 0x00, 0x01, 0x00, 0x01, 0, 0, 0x0E, 0x10, 0x00, 0x04, 93, 184, 216, 34 };
        private static readonly byte[] AnswerAaaa =
        {
            0xC0, 0x0C, 0x00, 0x1C, 0x00, 0x01, 0, 0, 0x0E, 0x10, 0x00, 0x10,
            0x20, 0x01, 0x0D, 0xB8, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x01
        };

        private static byte[] Packet(params byte[][] parts) => parts.SelectMany(x => x).ToArray();

        [Fact]
        public void Response_parses_into_questions_and_answers()
        {
            var response = new DnsPacketParser().ParseResponse(Packet(Header, Question, AnswerA, AnswerAaaa));

            Assert.Equal(new[] { "example.com" }, response.Questions);
            Assert.Equal(new[] { "example.com", "example.com" }, response.Answers.Select(x => x.Domain));
            Assert.Equal(new[] { IPAddress.Parse("93.184.216.34"), IPAddress.Parse("2001:db8::1") }, response.Answers.Select(x => x.Address));
        }

        [Theory]
        [InlineData("query")]
        [InlineData("cname")]
        public void Non_simple_response_or_unsupported_record_gives_empty(string kind)
        {
            var header = (byte[]) Header.Clone();
            var answer = (byte[]) AnswerA.Clone();
            if (kind == "query")
            {
                header[2] = 0x01;
            }
            else
            {
                answer[3] = 5;
            }

            var response = new DnsPacketParser().ParseResponse(Packet(header, Question, answer, AnswerAaaa));

            Assert.Same(DnsResponse.Empty, response);
        }

        [Theory]
        [InlineData("truncated")]
        [InlineData("forward-pointer")]
        public void Malformed_response_throws_InvalidDataException(string kind)
        {
            var packet = Packet(Header, Question, AnswerA, AnswerAaaa);
            if (kind == "truncated")
            {
                Array.Resize(ref packet, packet.Length - 5);
            }
            else
            {
                // The first answer's name points past itself.
                packet[Header.Length + Question.Length + 1] = 0x40;
            }

            Assert.Throws<InvalidDataException>(() => new DnsPacketParser().ParseResponse(packet));
        }
    }
}
