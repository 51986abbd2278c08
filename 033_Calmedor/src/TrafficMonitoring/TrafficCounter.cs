namespace TrafficMonitoring
{
    /// <summary>
    /// Byte totals of an adapter since it came up.
    /// </summary>
    internal interface TrafficCounter
    {
        long GetTotalIn();

        long GetTotalOut();
    }
}
