namespace HJJ8hCxcs9EtxfdkvUb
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
