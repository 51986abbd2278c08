// Stand-in for the subscription and purchase backend (the unified API behind Foundation.Backend's IApiClient).
// It keeps accounts in memory: a signed-in account holds no package, so every user is unpaid; nothing is sold
// (purchases and upsells are refused); a package is added only by a caller's own AddPackage call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Backend;
using Foundation.Common.Rpc.Subscription;
using Foundation.UnifiedApi;
using Foundation.UnifiedApi.Rpc;

namespace SubscriptionBackend
{
    public sealed class SubscriptionBackendClient : IApiClient
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, List<SubscriptionPackage>> _packages =
            new Dictionary<string, List<SubscriptionPackage>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The signed-in account's login; null while anonymous.
        /// </summary>
        private string _login;

        /// <summary>
        /// The devices an account may use.
        /// </summary>
        public int DevicesMax { get; set; } = 1;

        /// <summary>
        /// The plans the configuration offers; none by default.
        /// </summary>
        public Product[] Products { get; set; } = new Product[0];

        /// <summary>
        /// Gives the account <paramref name="login"/> a package (paid or trial).
        /// </summary>
        public void AddPackage(string login, SubscriptionPackage package)
        {
            lock (_lock)
            {
                if (!_packages.TryGetValue(login, out var packages))
                {
                    _packages[login] = packages = new List<SubscriptionPackage>();
                }

                packages.Add(package);
            }
        }

        public Task<SubscriptionStatus> SignIn(SignInInfo info) => SignIn(info, null);

        public Task<SubscriptionStatus> SignIn(SignInInfo info, Func<IApiOperationMetadata, Task> continuation)
        {
            if (string.IsNullOrWhiteSpace(info?.Login) || string.IsNullOrEmpty(info.Password))
            {
                return Refuse<SubscriptionStatus>("The credentials are incomplete.");
            }

            lock (_lock)
            {
                _login = info.Login;
                return Task.FromResult(CurrentStatus());
            }
        }

        public Task<SubscriptionStatus> SignIn(string token) => SignIn(token, null);

        public Task<SubscriptionStatus> SignIn(string token, Func<IApiOperationMetadata, Task> continuation)
        {
            return Refuse<SubscriptionStatus>("The token is unknown.");
        }

        public Task<SubscriptionStatus> SignOut() => SignOut(null);

        public Task<SubscriptionStatus> SignOut(Func<IApiOperationMetadata, Task> continuation)
        {
            lock (_lock)
            {
                _login = null;
                return Task.FromResult(CurrentStatus());
            }
        }

        /// <summary>
        /// A confirmation mail goes to the address; the link waits for it. An address without '@' is refused.
        /// </summary>
        public Task<DeviceLinkStatus> LinkDevice(string email)
        {
            if (string.IsNullOrEmpty(email) || !email.Contains("@"))
            {
                return Refuse<DeviceLinkStatus>("The address is not an email address.");
            }

            return Task.FromResult(DeviceLinkStatus.WaitingConfirmation);
        }

        public Task<PurchaseReceipt> Purchase(string plan, PaymentDetails details)
        {
            return Refuse<PurchaseReceipt>("Purchases are not available.");
        }

        public Task<PurchaseReceipt> SubmitUpsellDecision(UpsellProduct product, bool accept)
        {
            return Refuse<PurchaseReceipt>("Purchases are not available.");
        }

        public Task<SubscriptionStatus> QuerySubscription() => QuerySubscription(CancellationToken.None);

        public Task<SubscriptionStatus> QuerySubscription(CancellationToken token)
        {
            lock (_lock)
            {
                return Task.FromResult(CurrentStatus());
            }
        }

        public Task<SubscriptionConfiguration> QuerySubscriptionConfiguration() => QuerySubscriptionConfiguration(CancellationToken.None);

        public Task<SubscriptionConfiguration> QuerySubscriptionConfiguration(CancellationToken token)
        {
            return Task.FromResult(new SubscriptionConfiguration { Products = Products.ToArray() });
        }

        public Task<string> QueryServiceDiscovery(string country) => Refuse<string>("Not offered.");

        public Task<Bandwidth> QueryBandwidthFor24Hours() => Refuse<Bandwidth>("Not offered.");

        public Task<Bandwidth> QueryBandwidthFor24Hours(CancellationToken token) => Refuse<Bandwidth>("Not offered.");

        public Task<BandwidthStatus> SubmitBandwidthLimitReached() => Refuse<BandwidthStatus>("Not offered.");

        public Task<BandwidthStatus> SubmitBandwidthLimitReached(Func<IApiOperationMetadata, Task> continuation) => Refuse<BandwidthStatus>("Not offered.");

        public Task<BandwidthStatus> SubmitBandwidthLimitReached(CancellationToken token) => Refuse<BandwidthStatus>("Not offered.");

        public Task<BandwidthStatus> SubmitBandwidthLimitReached(Func<IApiOperationMetadata, Task> continuation, CancellationToken token) => Refuse<BandwidthStatus>("Not offered.");

        public Task AcknowledgeImc(string id) => Refuse<object>("Not offered.");

        public Task<ReferrerStatus> QueryReferrer() => Refuse<ReferrerStatus>("Not offered.");

        public Task<ReferrerStatus> QueryReferrer(Func<IApiOperationMetadata, Task> continuation) => Refuse<ReferrerStatus>("Not offered.");

        private SubscriptionStatus CurrentStatus()
        {
            if (_login == null)
            {
                return new SubscriptionStatus { IsAnonymous = true, DevicesMax = DevicesMax };
            }

            _packages.TryGetValue(_login, out var packages);
            return new SubscriptionStatus
            {
                IsAnonymous = false,
                Login = _login,
                Packages = packages?.ToArray() ?? new SubscriptionPackage[0],
                DevicesUsed = 1,
                DevicesMax = DevicesMax
            };
        }

        private static Task<T> Refuse<T>(string message)
        {
            var source = new TaskCompletionSource<T>();
            source.SetException(new UnifiedApiException(message, null));
            return source.Task;
        }
    }
}
