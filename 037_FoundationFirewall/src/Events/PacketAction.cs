namespace Foundation.Firewall.Events
{
    /// <summary>
    /// What happens to intercepted data once the handlers return.
    /// </summary>
    public enum PacketAction
    {
        /// <summary>
        /// The data goes on to its destination.
        /// </summary>
        Pass = 0,

        /// <summary>
        /// The data is dropped.
        /// </summary>
        Drop = 1,
    }
}
