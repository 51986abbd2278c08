using System.Linq;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Rpc.Subscription;
using Foundation.Sdk;

namespace Foundation.Premium
{
    /// <summary>
    /// Reads the subscription status value at each call: the user is premium when signed in with a
    /// package that has not expired.
    /// </summary>
    internal sealed class UserStatus : IUserStatus
    {
        private readonly IValueProvider<SubscriptionStatus> _subscriptionStatus;

        public UserStatus([NotNull] IValueProviderCatalog valueProviderCatalog)
        {
            Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));

            _subscriptionStatus = valueProviderCatalog.Get<SubscriptionStatus>(SdkValueProvider.SubscriptionStatus);
        }

        public bool IsPremium
        {
            get
            {
                var status = _subscriptionStatus.Value;

                return status != null && !status.IsAnonymous && status.Packages != null && status.Packages.Any(package => !package.HasExpired);
            }
        }
    }
}
