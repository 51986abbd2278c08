using System.Runtime.Serialization;

namespace Foundation.Common.Rpc.Subscription
{
    /// <summary>
    /// The account's subscription as the backend reports it.
    /// </summary>
    [DataContract]
    public sealed class SubscriptionStatus
    {
        /// <summary>
        /// True while no account is signed in on this device.
        /// </summary>
        [DataMember(Name = "anonymous")]
        public bool IsAnonymous { get; set; }

        [DataMember(Name = "login")]
        public string Login { get; set; }
    }
}
