/*
 * Reply from the tracker. KochavaService treats success == 1 as tracked.
 */
using System.Runtime.Serialization;

namespace Vpn.Client.Services.Tracking.Kochava
{
  [DataContract]
  internal sealed class KochavaResponse
  {
    [DataMember(Name = "success")]
    public int Success { get; set; }
  }
}
