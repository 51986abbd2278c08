using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Foundation.Analytics.GA.Builder;
using Foundation.Annotations;

namespace Foundation.Analytics.GA
{
    /// <summary>
    /// Sends hits to one analytics property.
    /// </summary>
    public interface IPropertyTracker
    {
        Task Track(HitBuilder builder);
    }

    /// <summary>
    /// Posts each hit, form-encoded with the protocol version, tracking id and client id, to the
    /// collect endpoint. Without a tracking id there is no property to send to, and nothing is sent.
    /// </summary>
    internal sealed class PropertyTracker : IPropertyTracker
    {
        private readonly HttpClient _client;
        private readonly System.Uri _endpoint;
        private readonly string _trackingId;
        private readonly string _identification;

        public PropertyTracker(HttpClient client, System.Uri endpoint, string trackingId, string identification)
        {
            _client = client;
            _endpoint = endpoint;
            _trackingId = trackingId;
            _identification = identification;
        }

        public async Task Track([NotNull] HitBuilder builder)
        {
            Check.NotNull(builder, nameof(builder));

            if (string.IsNullOrEmpty(_trackingId))
            {
                return;
            }

            var parameters = new[]
                {
                    new KeyValuePair<string, string>("v", "1"),
                    new KeyValuePair<string, string>("tid", _trackingId),
                    new KeyValuePair<string, string>("cid", _identification)
                }
                .Concat(builder.Parameters);

            using (var content = new FormUrlEncodedContent(parameters))
            using (var response = await _client.PostAsync(_endpoint, content).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
