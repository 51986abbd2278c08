using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Backend.Elite;
using Foundation.Common.IO;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Security;
using Foundation.Common.Serialization;
using Foundation.Common.Web;
using Foundation.Extensions;
using Foundation.ServiceDiscovery.Gpr;
using Foundation.UnifiedApi;
using Foundation.UnifiedApi.Rpc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace Foundation.Backend
{
    /// <summary>
    /// Calls the backend API at the configured endpoint. Each call is a POST of a JSON object to
    /// "{endpoint}/{operation}": the client's metadata under "metadata" and the call's arguments
    /// beside it; the account's token, when there is one, goes in the Authorization header. The
    /// answer is a JSON object with the call's result under "result" and, when the backend issues
    /// one (e.g. at sign-in or sign-out), a new token under "token", which replaces the stored
    /// one. Any failure gives UnifiedApiException; a cancelled call throws
    /// OperationCanceledException.
    /// </summary>
    internal sealed class ApiClient : IApiClient, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly IApiClientConfigurationInternal _configuration;
        private readonly HttpChannel _channel;

        public ApiClient([NotNull] IApiClientConfigurationInternal configuration)
        {
            _configuration = Check.NotNull(configuration, nameof(configuration));
            _channel = new HttpChannel(_configuration.Endpoint.Value, new ChannelParameters
            {
                Timeout = RequestTimeout,
                AcceptedMediaType = MediaType.Json,
                CertificateValidator = CertificateValidator.CreateDefaultPredicate(typeof(ApiClient))
            });
        }

        /// <summary>
        /// The addresses used while service discovery has given none.
        /// </summary>
        public static IReadOnlyList<Uri> DefaultBypassEndpoints { get; } = UApi.Default.Endpoints.Bypass.ToReadOnlyList();

        public static IReadOnlyList<Uri> DefaultDirectEndpoints { get; } = UApi.Default.Endpoints.Direct.ToReadOnlyList();

        public void Dispose() => _channel.Dispose();

        public Task<SubscriptionStatus> SignIn(SignInInfo info) => SignIn(info, null);

        public Task<SubscriptionStatus> SignIn([NotNull] SignInInfo info, Func<IApiOperationMetadata, Task> continuation) =>
            Invoke<SubscriptionStatus>("signin", new JObject { ["credentials"] = JObject.FromObject(Check.NotNull(info, nameof(info))) }, continuation, CancellationToken.None);

        public Task<SubscriptionStatus> SignIn(string token) => SignIn(token, null);

        public Task<SubscriptionStatus> SignIn([NotNull] string token, Func<IApiOperationMetadata, Task> continuation) =>
            Invoke<SubscriptionStatus>("signin", new JObject { ["token"] = Check.NotEmpty(token, nameof(token)) }, continuation, CancellationToken.None);

        public Task<SubscriptionStatus> SignOut() => SignOut(null);

        public Task<SubscriptionStatus> SignOut(Func<IApiOperationMetadata, Task> continuation) =>
            Invoke<SubscriptionStatus>("signout", new JObject(), continuation, CancellationToken.None);

        public Task<DeviceLinkStatus> LinkDevice([NotNull] string email) =>
            Invoke<DeviceLinkStatus>("device/link", new JObject { ["email"] = Check.NotEmpty(email, nameof(email)) }, null, CancellationToken.None);

        public Task<PurchaseReceipt> Purchase([NotNull] string plan, [NotNull] PaymentDetails details) =>
            Invoke<PurchaseReceipt>("purchase", new JObject { ["plan"] = Check.NotEmpty(plan, nameof(plan)), ["payment"] = JObject.FromObject(Check.NotNull(details, nameof(details))) }, null, CancellationToken.None);

        public Task<PurchaseReceipt> SubmitUpsellDecision([NotNull] UpsellProduct product, bool accept) =>
            Invoke<PurchaseReceipt>("upsell", new JObject { ["product"] = JObject.FromObject(Check.NotNull(product, nameof(product))), ["accept"] = accept }, null, CancellationToken.None);

        public Task<SubscriptionStatus> QuerySubscription() => QuerySubscription(CancellationToken.None);

        public Task<SubscriptionStatus> QuerySubscription(CancellationToken token) =>
            Invoke<SubscriptionStatus>("subscription", new JObject(), null, token);

        public Task<SubscriptionConfiguration> QuerySubscriptionConfiguration() => QuerySubscriptionConfiguration(CancellationToken.None);

        public Task<SubscriptionConfiguration> QuerySubscriptionConfiguration(CancellationToken token) =>
            Invoke<SubscriptionConfiguration>("subscription/configuration", new JObject(), null, token);

        public Task<string> QueryServiceDiscovery(string country) =>
            Invoke<string>("sd", new JObject { ["country"] = country }, null, CancellationToken.None);

        public Task<Bandwidth> QueryBandwidthFor24Hours() => QueryBandwidthFor24Hours(CancellationToken.None);

        public Task<Bandwidth> QueryBandwidthFor24Hours(CancellationToken token) =>
            Invoke<Bandwidth>("bandwidth", new JObject(), null, token);

        public Task<BandwidthStatus> SubmitBandwidthLimitReached() => SubmitBandwidthLimitReached(null, CancellationToken.None);

        public Task<BandwidthStatus> SubmitBandwidthLimitReached(Func<IApiOperationMetadata, Task> continuation) => SubmitBandwidthLimitReached(continuation, CancellationToken.None);

        public Task<BandwidthStatus> SubmitBandwidthLimitReached(CancellationToken token) => SubmitBandwidthLimitReached(null, token);

        public Task<BandwidthStatus> SubmitBandwidthLimitReached(Func<IApiOperationMetadata, Task> continuation, CancellationToken token) =>
            Invoke<BandwidthStatus>("bandwidth/limit", new JObject(), continuation, token);

        public Task AcknowledgeImc([NotNull] string id) =>
            Invoke<JToken>("imc/ack", new JObject { ["id"] = Check.NotEmpty(id, nameof(id)) }, null, CancellationToken.None);

        public Task<ReferrerStatus> QueryReferrer() => QueryReferrer(null);

        public Task<ReferrerStatus> QueryReferrer(Func<IApiOperationMetadata, Task> continuation) =>
            Invoke<ReferrerStatus>("referrer", new JObject(), continuation, CancellationToken.None);

        private async Task<T> Invoke<T>(string operation, JObject arguments, Func<IApiOperationMetadata, Task> continuation, CancellationToken cancellationToken)
        {
            var metadata = _configuration.CreateMetadata();
            arguments["metadata"] = metadata.ToJson();

            var content = new StringContent(arguments.ToString(Formatting.None), Encoding.UTF8);
            content.Headers.ContentType = MediaType.Json;

            _channel.UpdateBaseAddress(_configuration.Endpoint.Value);
            Uri requestUri = null;
            T result;
            try
            {
                using (var request = _channel.CreateRequest(HttpMethod.Post, new Uri(operation, UriKind.Relative), content))
                {
                    requestUri = request.AbsoluteUri;
                    var token = metadata.AuthorizationToken?.Value;
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.WithHeader("Authorization", "Bearer " + token);
                    }

                    using (var response = await request.Invoke(cancellationToken).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();

                        var document = await response.ReadAsJson(cancellationToken).ConfigureAwait(false) as JObject
                                       ?? throw new FileFormatException(requestUri, "The answer is not a JSON object.");
                        result = ReadResult<T>(document["result"], requestUri);

                        if (document["token"]?.Type == JTokenType.String && metadata.AuthorizationToken != null)
                        {
                            metadata.AuthorizationToken.Value = document.Value<string>("token");
                        }
                    }
                }
            }
            catch (Exception exception) when (exception is HttpChannelException || exception is FileFormatException || exception is SerializationException)
            {
                Logger.Warn(exception, "{0}: the call failed.", operation);
                throw new UnifiedApiException($"The call '{operation}' to {requestUri} failed: {exception.Message}", exception);
            }
            catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
            {
                throw new UnifiedApiException($"The call '{operation}' to {requestUri} timed out.", exception);
            }

            if (continuation != null)
            {
                await continuation(new OperationMetadata(operation, requestUri)).ConfigureAwait(false);
            }

            return result;
        }

        private static T ReadResult<T>(JToken document, Uri requestUri)
        {
            if (typeof(T) == typeof(JToken))
            {
                return (T) (object) document;
            }

            if (document == null || document.Type == JTokenType.Null)
            {
                throw new FileFormatException(requestUri, "The answer has no result.");
            }

            try
            {
                return ObjectFormatter.IsDataContract<T>()
                    ? ObjectFormatter.FromJson<T>(document.ToString(Formatting.None))
                    : document.ToObject<T>();
            }
            catch (Exception exception) when (exception is JsonException || exception is ArgumentException)
            {
                throw new SerializationException(exception.Message, exception);
            }
        }

        private sealed class OperationMetadata : IApiOperationMetadata
        {
            public OperationMetadata(string operation, Uri requestUri)
            {
                Operation = operation;
                RequestUri = requestUri;
            }

            public string Operation { get; }

            public Uri RequestUri { get; }
        }
    }
}
