namespace JaldaLin.OnionFruit.Windows.Components.Network.Enums
{
    /// <summary>
    /// Which address family's DNS resolvers are asked first
    /// </summary>
    public enum DnsPriority
    {
        None,
        Ipv4First,
        Ipv6First
    }
}
