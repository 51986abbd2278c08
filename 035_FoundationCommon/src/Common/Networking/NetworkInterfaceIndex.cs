namespace Foundation.Common.Networking
{
    /// <summary>
    /// The index of a network interface as the system numbers it; zero is no interface.
    /// </summary>
    public enum NetworkInterfaceIndex
    {
        Unknown = 0
    }
}
