namespace Routing
{
    /// <summary>
    /// Which addresses of an adapter a DNS or route setting is for.
    /// </summary>
    internal enum RouteFlags
    {
        None,
        IPv4,
        IPv6,
        Dns
    }
}
