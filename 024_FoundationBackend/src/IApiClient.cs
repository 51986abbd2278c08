/*
 * Declares the asynchronous contract of the backend API client: sign-in and sign-out, device
 * linking, purchases, upsell decisions, subscription, bandwidth and service-discovery queries,
 * referrer status and Imc acknowledgement. Several operations also have overloads that take a
 * continuation receiving IApiOperationMetadata, a CancellationToken, or both.
 * IApiClientConfiguration supplies the authorization token and the endpoint through value
 * providers.
 */
using System;
using Foundation.Common.Data;
using Foundation.Common.Rpc.Subscription;
using Foundation.UnifiedApi;
using Foundation.UnifiedApi.Rpc;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Backend
{
    public interface IApiClient
    {
        Task<SubscriptionStatus> SignIn(SignInInfo info);
        /// <summary>
        /// Continuation overloads pass the operation's IApiOperationMetadata to an asynchronous
        /// callback supplied by the caller.
        /// </summary>
        Task<SubscriptionStatus> SignIn(SignInInfo info, Func<IApiOperationMetadata, Task> continuation);

        /// <summary>
        /// Token-based alternative to signing in with SignInInfo; both forms return a
        /// SubscriptionStatus.
        /// </summary>
        Task<SubscriptionStatus> SignIn(string token);
        Task<SubscriptionStatus> SignIn(string token, Func<IApiOperationMetadata, Task> continuation);

        Task<SubscriptionStatus> SignOut();
        Task<SubscriptionStatus> SignOut(Func<IApiOperationMetadata, Task> continuation);

        Task<DeviceLinkStatus> LinkDevice(string email);

        Task<PurchaseReceipt> Purchase(string plan, PaymentDetails details);
        Task<PurchaseReceipt> SubmitUpsellDecision(UpsellProduct product, bool accept);

        Task<SubscriptionStatus> QuerySubscription();
        Task<SubscriptionStatus> QuerySubscription(CancellationToken token);

        Task<SubscriptionConfiguration> QuerySubscriptionConfiguration();
        Task<SubscriptionConfiguration> QuerySubscriptionConfiguration(CancellationToken token);

        Task<string> QueryServiceDiscovery(string country);

        Task<Bandwidth> QueryBandwidthFor24Hours();
        Task<Bandwidth> QueryBandwidthFor24Hours(CancellationToken token);

        Task<BandwidthStatus> SubmitBandwidthLimitReached();
        Task<BandwidthStatus> SubmitBandwidthLimitReached(Func<IApiOperationMetadata, Task> continuation);
        Task<BandwidthStatus> SubmitBandwidthLimitReached(CancellationToken token);
        /// <summary>
        /// Takes both the continuation and the cancellation token.
        /// </summary>
        Task<BandwidthStatus> SubmitBandwidthLimitReached(Func<IApiOperationMetadata, Task> continuation, CancellationToken token);

        Task AcknowledgeImc(string id);

        Task<ReferrerStatus> QueryReferrer();
        Task<ReferrerStatus> QueryReferrer(Func<IApiOperationMetadata, Task> continuation);
    }

    public interface IApiClientConfiguration
    {
        /// <summary>
        /// Both values come from an IValueProvider rather than being fixed values.
        /// </summary>
        IValueProvider<string> AuthorizationToken { get; }
        IValueProvider<Uri> Endpoint { get; }
    }
}
