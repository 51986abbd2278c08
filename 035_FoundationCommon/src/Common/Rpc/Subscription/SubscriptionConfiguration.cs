using System.Runtime.Serialization;

namespace Foundation.Common.Rpc.Subscription
{
    /// <summary>
    /// The plans the backend offers.
    /// </summary>
    [DataContract]
    public sealed class SubscriptionConfiguration
    {
        [DataMember(Name = "products")]
        public Product[] Products { get; set; } = new Product[0];

        /// <summary>
        /// Experiments the backend runs on this client; null when it sends none.
        /// </summary>
        [DataMember(Name = "feature_hint")]
        public FeatureHint FeatureHint { get; set; }
    }
}
