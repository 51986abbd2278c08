namespace Vpn.Common.Sdk.Analytics
{
    /// <summary>
    /// The product's own analytics property; the product registers it.
    /// </summary>
    public interface IAnalyticsInfo
    {
        string TrackingId { get; }
    }
}
