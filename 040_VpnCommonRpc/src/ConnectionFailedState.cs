namespace Vpn.Common.Rpc
{
    /// <summary>
    /// Why a connection attempt failed; carried by <see cref="Faults.VpnConnectionFault"/>. No caller
    /// names a value of its own.
    /// </summary>
    public enum ConnectionFailedState
    {
    }
}
