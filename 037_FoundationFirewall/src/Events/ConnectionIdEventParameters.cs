namespace Foundation.Firewall.Events
{
    /// <summary>
    /// An event about one connection or socket, named by the id the firewall gave it.
    /// </summary>
    public class ConnectionIdEventParameters
    {
        public ConnectionIdEventParameters(ulong id)
        {
            Id = id;
        }

        public ulong Id { get; }
    }
}
