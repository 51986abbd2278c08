/*
 * Traffic monitor settings: an interval and a starting inbound total.
 */
namespace Calmedor.ComLib;

using System.Runtime.Serialization;

[DataContract]
public class TrafficMonitorParams
{
    [DataMember] public int Interval { get; set; }
    [DataMember] public ulong CurrentTrafficIn { get; set; }
}
