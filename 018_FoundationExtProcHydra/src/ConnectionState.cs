namespace Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Per-address outcome; values are implicit from 0 in declaration order, so reordering changes
    /// them.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Connection is OK
        /// </summary>
        ConnectionSuccessful,

        /// <summary>
        /// generic socket error
        /// </summary>
        ConnectionSocketError,

        /// <summary>
        /// unexpected close
        /// </summary>
        ConnectionUnexpectedClose,

        /// <summary>
        /// timeout
        /// </summary>
        ConnectionTimeout,

        /// <summary>
        /// authentication error
        /// </summary>
        ConnectionErrorServerAuth,

        /// <summary>
        /// client disconnect
        /// </summary>
        ConnectionDisconnected,
    }
}
