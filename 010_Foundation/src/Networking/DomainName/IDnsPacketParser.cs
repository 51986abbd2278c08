/*
 * Contract for turning raw DNS response bytes into a DnsResponse.
 */
using System;
using Foundation.Common.Networking;

namespace Foundation.Networking.DomainName
{
    public interface IDnsPacketParser
    {
        DnsResponse ParseResponse(ReadOnlySpan<byte> data);
    }
}
