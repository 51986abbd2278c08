using System;
using System.Runtime.Serialization;

namespace Foundation.Common.Rpc.Subscription
{
    /// <summary>
    /// One package (plan period) of an account's subscription.
    /// </summary>
    [DataContract]
    public sealed class SubscriptionPackage
    {
        [DataMember(Name = "expiration_date")]
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// True for a trial package (a trial plan that has not been paid for yet).
        /// </summary>
        [DataMember(Name = "trial")]
        public bool IsTrial { get; set; }

        /// <summary>
        /// Whether the package's expiration date (UTC) has passed.
        /// </summary>
        public bool HasExpired => ExpirationDate.ToUniversalTime() <= DateTime.UtcNow;
    }
}
