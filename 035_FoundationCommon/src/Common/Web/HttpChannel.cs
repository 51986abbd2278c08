using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Foundation.Common.Web
{
    public sealed class ChannelParameters
    {
        /// <summary>
        /// How long one request may take; infinite when not set.
        /// </summary>
        public TimeSpan Timeout { get; set; } = System.Threading.Timeout.InfiniteTimeSpan;

        /// <summary>
        /// The largest response body read, in bytes; a larger one fails the request. No limit when 0.
        /// </summary>
        public long MaxPayloadSize { get; set; }

        /// <summary>
        /// Sent as the Accept header of each request; none when not set.
        /// </summary>
        public MediaTypeHeaderValue AcceptedMediaType { get; set; }

        /// <summary>
        /// How long a connection to the service may stay idle before it is closed; the system's
        /// default when not set.
        /// </summary>
        public TimeSpan MaxIdleTime { get; set; }

        /// <summary>
        /// Decides whether the service's certificate is accepted; the system's check when not set.
        /// </summary>
        public Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> CertificateValidator { get; set; }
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
            BaseAddress = Check.NotNull(baseAddress, nameof(baseAddress));
            _parameters = parameters ?? new ChannelParameters();
            _client = CreateClient();
        }

        public Uri BaseAddress { get; private set; }

        public HttpChannelRequest CreateRequest(HttpMethod method, Uri relativeUri, HttpContent content)
        {
            var request = new HttpRequestMessage(method, new Uri(BaseAddress, relativeUri)) { Content = content };
            if (_parameters.MaxIdleTime > TimeSpan.Zero)
            {
                ServicePointManager.FindServicePoint(request.RequestUri).MaxIdleTime = (int) _parameters.MaxIdleTime.TotalMilliseconds;
            }

            return new HttpChannelRequest(Volatile.Read(ref _client), request);
        }

        public void UpdateBaseAddress(Uri baseAddress)
        {
            BaseAddress = Check.NotNull(baseAddress, nameof(baseAddress));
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
            var handler = new HttpClientHandler();
            if (_parameters.CertificateValidator != null)
            {
                handler.ServerCertificateCustomValidationCallback = _parameters.CertificateValidator;
            }

            var client = new HttpClient(handler) { Timeout = _parameters.Timeout };
            if (_parameters.MaxPayloadSize > 0)
            {
                client.MaxResponseContentBufferSize = _parameters.MaxPayloadSize;
            }

            if (_parameters.AcceptedMediaType != null)
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(_parameters.AcceptedMediaType.MediaType));
            }

            return client;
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
        /// Sends the request; a failure to reach the service throws HttpChannelException, whose
        /// metadata holds the cause.
        /// </summary>
        public async Task<HttpChannelResponse> Invoke(CancellationToken token)
        {
            try
            {
                var response = await _client.SendAsync(_request, token).ConfigureAwait(false);
                return new HttpChannelResponse(response);
            }
            catch (HttpRequestException exception)
            {
                throw new HttpChannelException(new ResponseMetadata(_request.RequestUri, exception.GetBaseException()), exception);
            }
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

        /// <summary>
        /// Reads the body as JSON; a body that is not JSON throws FileFormatException.
        /// </summary>
        public async Task<JToken> ReadAsJson(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var text = await _response.Content.ReadAsStringAsync().ConfigureAwait(false);

            try
            {
                return JToken.Parse(text);
            }
            catch (JsonReaderException exception)
            {
                throw new FileFormatException(_response.RequestMessage?.RequestUri, exception.Message);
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

        internal ResponseMetadata(Uri requestUri, Exception exception)
        {
            RequestUri = requestUri;
            Exception = exception;
        }

        private Uri RequestUri { get; }

        private HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The service's address when the request names its host by IP address; else null.
        /// </summary>
        public IPEndPoint RemoteEndPoint =>
            RequestUri != null && IPAddress.TryParse(RequestUri.Host.Trim('[', ']'), out var address) ? new IPEndPoint(address, RequestUri.Port) : null;

        /// <summary>
        /// Why the service could not be reached; null when it answered.
        /// </summary>
        public Exception Exception { get; }

        public override string ToString() => Exception != null
            ? $"nothing from {RequestUri}: {Exception.Message}"
            : $"{(int) StatusCode} {StatusCode} from {RequestUri}";
    }

    [Serializable]
    public sealed class HttpChannelException : Exception
    {
        public HttpChannelException(ResponseMetadata responseMetadata)
            : this(responseMetadata, null)
        {
        }

        public HttpChannelException(ResponseMetadata responseMetadata, Exception innerException)
            : base("The service answered " + responseMetadata, innerException)
        {
            ResponseMetadata = responseMetadata;
        }

        public ResponseMetadata ResponseMetadata { get; }
    }
}
