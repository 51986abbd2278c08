using System;
using System.Runtime.Serialization;

namespace Foundation.UnifiedApi
{
    /// <summary>
    /// The backend's receipt of a purchase.
    /// </summary>
    [DataContract]
    public sealed class PurchaseReceipt
    {
    }

    /// <summary>
    /// How a purchase is paid.
    /// </summary>
    [DataContract]
    public sealed class PaymentDetails
    {
    }

    /// <summary>
    /// A product offered as an upgrade.
    /// </summary>
    [DataContract]
    public sealed class UpsellProduct
    {
    }

    /// <summary>
    /// The traffic of the last 24 hours.
    /// </summary>
    [DataContract]
    public sealed class Bandwidth
    {
        [DataMember]
        public long Consumed { get; set; }

        [DataMember]
        public long Limit { get; set; }

        [DataMember]
        public bool IsLimitReached { get; set; }

        [DataMember]
        public TimeSpan ResetTimeRemaining { get; set; }
    }

    /// <summary>
    /// The state of the user's referrals.
    /// </summary>
    [DataContract]
    public sealed class ReferrerStatus
    {
    }
}
