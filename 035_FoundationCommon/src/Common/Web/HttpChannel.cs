using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Common.Web
{
    public sealed class ChannelParameters
    {
        /// <summary>
        /// How long one request may take; infinite when not set.
        /// </summary>
        public TimeSpan Timeout { get; set; } = System.Threading.Timeout.InfiniteTimeSpan;
    }

    public static class MediaType
    {
        public static MediaTypeHeaderValue Json => new MediaTypeHeaderValue("application/json");

        public static MediaTypeHeaderValue OctetStream => new MediaTypeHeaderValue("application/octet-stream");
    }

    /// <summary>
    /// Talks HTTP to one service: requests are made relative to its base address and share one
    /// client, which <see cref="Recycle"/> replaces to drop the cached connections.
    /// </summary>
    public sealed class HttpChannel : IDisposable
    {
        private readonly ChannelParameters _parameters;
        private HttpClient _client;

        public HttpChannel(Uri baseAddress, ChannelParameters parameters)
        {
            BaseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
            _parameters = parameters ?? new ChannelParameters();
            _client = CreateClient();
        }

        public Uri BaseAddress { get; private set; }

        public HttpChannelRequest CreateRequest(HttpMethod method, Uri relativeUri, HttpContent content)
        {
            var request = new HttpRequestMessage(method, new Uri(BaseAddress, relativeUri)) { Content = content };
            return new HttpChannelRequest(Volatile.Read(ref _client), request);
        }

        public void UpdateBaseAddress(Uri baseAddress)
        {
            BaseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
        }

        public Task Recycle()
        {
            Interlocked.Exchange(ref _client, CreateClient())?.Dispose();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _client, null)?.Dispose();
        }

        private HttpClient CreateClient()
        {
            return new HttpClient { Timeout = _parameters.Timeout };
        }
    }

    public sealed class HttpChannelRequest : IDisposable
    {
        private readonly HttpClient _client;
        private readonly HttpRequestMessage _request;

        internal HttpChannelRequest(HttpClient client, HttpRequestMessage request)
        {
            _client = client ?? throw new ObjectDisposedException(nameof(HttpChannel));
            _request = request;
        }

        public Uri AbsoluteUri => _request.RequestUri;

        public HttpChannelRequest WithHeader(string name, string value)
        {
            _request.Headers.TryAddWithoutValidation(name, value);
            return this;
        }

        /// <summary>
        /// Sends the request; a failure to reach the service throws HttpRequestException.
        /// </summary>
        public async Task<HttpChannelResponse> Invoke(CancellationToken token)
        {
            var response = await _client.SendAsync(_request, token).ConfigureAwait(false);
            return new HttpChannelResponse(response);
        }

        public void Dispose()
        {
            _request.Dispose();
        }
    }

    public sealed class HttpChannelResponse : IDisposable
    {
        private readonly HttpResponseMessage _response;

        internal HttpChannelResponse(HttpResponseMessage response)
        {
            _response = response;
            Metadata = new ResponseMetadata(response.RequestMessage?.RequestUri, response.StatusCode);
        }

        public ResponseMetadata Metadata { get; }

        /// <exception cref="HttpChannelException">The status code is not 2xx.</exception>
        public void EnsureSuccessStatusCode()
        {
            if (!_response.IsSuccessStatusCode)
            {
                throw new HttpChannelException(Metadata);
            }
        }

        public void Dispose()
        {
            _response.Dispose();
        }
    }

    public sealed class ResponseMetadata
    {
        internal ResponseMetadata(Uri requestUri, HttpStatusCode statusCode)
        {
            RequestUri = requestUri;
            StatusCode = statusCode;
        }

        private Uri RequestUri { get; }

        private HttpStatusCode StatusCode { get; }

        public override string ToString() => $"{(int) StatusCode} {StatusCode} from {RequestUri}";
    }

    [Serializable]
    public sealed class HttpChannelException : Exception
    {
        public HttpChannelException(ResponseMetadata responseMetadata)
            : base("The service answered " + responseMetadata)
        {
            ResponseMetadata = responseMetadata;
        }

        public ResponseMetadata ResponseMetadata { get; }
    }
}
