using System;
using System.Net.Http;
using Foundation.Analytics.GA.Parameters;
using Foundation.Annotations;
using Foundation.Common.Debugging;

namespace Foundation.Analytics.GA
{
    public interface IPropertyTrackerFactory
    {
        IPropertyTracker Create(IGoogleAnalyticsParameters parameters);

        IPropertyTracker Create(string trackingId, string identification);
    }

    /// <summary>
    /// Trackers share one HTTP client and post to the measurement protocol's collect endpoint; the
    /// quirk "analytics"/"endpoint" overrides it.
    /// </summary>
    internal sealed class PropertyTrackerFactory : IPropertyTrackerFactory, IDisposable
    {
        private static readonly Uri DefaultEndpoint = new Uri("https://www.google-analytics.com/collect");

        private readonly HttpClient _client = new HttpClient();
        private readonly Uri _endpoint = Quirks.Instance["analytics"].Get<Uri>("endpoint").Value ?? DefaultEndpoint;

        public IPropertyTracker Create([NotNull] IGoogleAnalyticsParameters parameters)
        {
            Check.NotNull(parameters, nameof(parameters));

            return Create(parameters.TrackingId, parameters.Identification);
        }

        public IPropertyTracker Create(string trackingId, string identification)
        {
            return new PropertyTracker(_client, _endpoint, trackingId, identification);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
