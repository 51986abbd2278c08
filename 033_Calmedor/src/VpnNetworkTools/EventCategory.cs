namespace VpnNetworkTools
{
    /// <summary>
    /// Which command the adapter tool runs for each binding.
    /// </summary>
    internal enum EventCategory
    {
        General,
        Network
    }
}
