namespace Vpn.Common.Rpc
{
    /// <summary>
    /// The state of the VPN connection as the service reports it.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,

        Connecting,

        Connected,

        Disconnecting
    }
}
