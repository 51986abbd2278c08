using System.Runtime.Serialization;

namespace Foundation.Common.Rpc.Subscription
{
    /// <summary>
    /// The plans the backend offers.
    /// </summary>
    [DataContract]
    public sealed class SubscriptionConfiguration
    {
    }
}
