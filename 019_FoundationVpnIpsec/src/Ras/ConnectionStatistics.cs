/*
 * Immutable snapshot of one connection's byte counters, received and transmitted, read from RAS
 * statistics.
 */
namespace Foundation.Vpn.Ipsec.Ras;

internal readonly struct ConnectionStatistics
{
    public ConnectionStatistics(long bytesReceived, long bytesTransmitted)
    {
        BytesReceived = bytesReceived;
        BytesTransmitted = bytesTransmitted;
    }

    public long BytesReceived { get; }

    public long BytesTransmitted { get; }
}
