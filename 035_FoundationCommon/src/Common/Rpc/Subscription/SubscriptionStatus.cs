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

        /// <summary>
        /// The account's subscription packages, expired ones included.
        /// </summary>
        [DataMember(Name = "packages")]
        public SubscriptionPackage[] Packages { get; set; } = new SubscriptionPackage[0];

        [DataMember(Name = "devices_used")]
        public int DevicesUsed { get; set; }

        [DataMember(Name = "devices_max")]
        public int DevicesMax { get; set; }
    }
}
