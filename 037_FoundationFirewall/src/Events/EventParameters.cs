using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Foundation.Firewall.Rules;

namespace Foundation.Firewall.Events
{
    /// <summary>
    /// A TCP connection. On a connect request a handler may redirect it (RemoteEndPoint) or change
    /// how the firewall treats it (FilteringFlags).
    /// </summary>
    public interface ITcpConnectionEventParameters
    {
        int ProcessId { get; }
        FilteringRuleDirection Direction { get; }
        AddressFamily AddressFamily { get; }
        IPEndPoint LocalEndPoint { get; }
        IPEndPoint RemoteEndPoint { get; set; }
        FilteringFlags FilteringFlags { get; set; }
    }

    /// <summary>
    /// Data received or sent on a TCP connection; Action decides whether it goes on.
    /// </summary>
    public interface ITcpDataEventParameters
    {
        IReadOnlyCollection<byte> Data { get; }
        PacketAction Action { get; set; }
    }

    /// <summary>
    /// A UDP connect request; a handler may redirect it or change its filtering flags.
    /// </summary>
    public interface IUdpConnectionEventParameters
    {
        int ProcessId { get; }
        AddressFamily AddressFamily { get; }
        IPEndPoint LocalEndPoint { get; }
        IPEndPoint RemoteEndPoint { get; set; }
        FilteringFlags FilteringFlags { get; set; }
    }

    /// <summary>
    /// A UDP socket being created or closed.
    /// </summary>
    public interface IUdpSocketEventParameters
    {
        int ProcessId { get; }
        AddressFamily AddressFamily { get; }
        IPEndPoint LocalEndPoint { get; }
    }

    /// <summary>
    /// A datagram received from or sent to RemoteEndPoint; Action decides whether it goes on.
    /// </summary>
    public interface IUdpDataEventParameters
    {
        IPEndPoint RemoteEndPoint { get; }
        ReadOnlyMemory<byte> Data { get; }
        PacketAction Action { get; set; }
    }

    /// <summary>
    /// A raw IP packet with the interface it crosses; Action decides whether it goes on.
    /// </summary>
    public interface IIPEventParameters
    {
        AddressFamily AddressFamily { get; }
        int HeaderSize { get; }
        int CompartmentId { get; }
        int InterfaceIndex { get; }
        int SubInterfaceIndex { get; }
        bool IsReadOnly { get; }
        IReadOnlyCollection<byte> Data { get; }
        PacketAction Action { get; set; }
    }
}
