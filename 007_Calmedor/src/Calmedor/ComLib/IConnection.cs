/*
 * Duplex WCF contracts for driving the VPN. The client prepares the network and RAS phone book,
 * connects with ConnectOptions, disconnects, queries state or the last unhandled network change,
 * and can start a SoftEther update. The service reports back through IConnectionCallback: state
 * changes, SoftEther updates, network loss, traffic, network changes and exceptions arrive as
 * one-way notifications.
 */
namespace Calmedor.ComLib;

using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

/// <summary>
/// Required session mode ties each client channel to a session, which a duplex contract needs to
/// reach that client's callback.
/// </summary>
[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IConnectionCallback))]
public interface IConnection
{
    [OperationContract]
    void EnableNetwork();

    [OperationContract]
    void PrepareRasBook();
    [OperationContract]
    IPAddress RemoteAddress();

    [OperationContract]
    void Connect(ConnectOptions options);

    [OperationContract]
    void Disconnect(bool hard);

    [OperationContract]
    bool CheckForExistingRasConnections();

    [OperationContract]
    ConnectionState GetCurrentConnectionState();

    [OperationContract]
    void BeginUpdateSoftEtherVpn(string url, string hash);

    [OperationContract]
    NetworkChangeInfo GetLastNonHandledNetworkChange();
}

[ServiceContract]
public interface IConnectionCallback
{
    [OperationContract(IsOneWay = true)]
    void ConnectionStateChanged(ConnectionStateChanged state);

    [OperationContract(IsOneWay = true)]
    void SoftEtherVpnUpdated(string hash);

    [OperationContract(IsOneWay = true)]
    void NetworkDisabled();

    [OperationContract(IsOneWay = true)]
    void TrafficUpdate(TrafficInfo info);

    [OperationContract(IsOneWay = true)]
    void OnLanneTecException();

    [OperationContract(IsOneWay = true)]
    void OnNetworkChange(NetworkChangeInfo info);

    /// <summary>
    /// Unlike the other callback operations this one is request-reply, so the service waits for the
    /// client to return the resolved addresses.
    /// </summary>
    [OperationContract]
    IPAddress[] ApiResolve(string hostname, AddressFamily family);
}
