/*
 * Data contract for a JSON payload with two integer timestamps. Because both members are required,
 * deserializing fails if either key is absent.
 */
using System.Runtime.Serialization;

namespace Vpn.Client.Services.PrivacyPolicyUpdate
{
  [DataContract]
  internal sealed class PrivacyPolicyUpdateInfoRaw
  {
    [DataMember(Name = "enable_popup_timestamp", IsRequired = true)]
    public long EnablePopupTimestamp { get; set; }

    [DataMember(Name = "policy_effective_timestamp", IsRequired = true)]
    public long PolicyEffectiveTimestamp { get; set; }
  }
}
