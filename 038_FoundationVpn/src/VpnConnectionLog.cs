using System.Net;

namespace Foundation.Vpn
{
    /// <summary>
    /// Takes the log entries of one connection attempt; Complete ends the log.
    /// </summary>
    public interface IVpnConnectionLogConsumer
    {
        void AddEntry(VpnConnectionLogEntry entry);

        void Complete();
    }

    /// <summary>
    /// One server tried in a connection attempt and its outcome (fault 0 is success).
    /// </summary>
    public sealed class VpnConnectionLogEntry
    {
        public VpnConnectionLogEntry(string host, int protocol, IPAddress endPoint, int port, int fault, int reason)
        {
            Host = host;
            Protocol = protocol;
            EndPoint = endPoint;
            Port = port;
            Fault = fault;
            Reason = reason;
        }

        public string Host { get; }
        public int Protocol { get; }
        public IPAddress EndPoint { get; }
        public int Port { get; }
        public int Fault { get; }
        public int Reason { get; }

        public override string ToString() => $"{Host} {EndPoint}:{Port} protocol={Protocol} fault={Fault} reason={Reason}";
    }
}
