/*
 * Lists the lifecycle states of a connection, from Idle through Connecting and Connected to
 * Disconnected.
 */
namespace Foundation.ExtProc.Hydra
{
    public enum OperationalState
    {
        /// <summary>Idle</summary>
        Idle,

        /// <summary>Connecting</summary>
        Connecting,

        /// <summary>Connected</summary>
        Connected,

        /// <summary>Disconnected</summary>
        Disconnected,
    }
}
