namespace Foundation.Analytics.GA.Parameters
{
    /// <summary>
    /// Whose hits go where: the property's tracking id and the client's identification.
    /// </summary>
    public interface IGoogleAnalyticsParameters
    {
        string TrackingId { get; }

        string Identification { get; }
    }
}
