/*
 * Data contract for a traffic report: running totals in and out alongside the amounts added since
 * the previous report, all as unsigned 64-bit counts.
 */
namespace Calmedor.ComLib;

using System.Runtime.Serialization;

[DataContract]
public class TrafficInfo
{
    [DataMember] public ulong CurrentTrafficIn { get; set; }
    [DataMember] public ulong CurrentTrafficOut { get; set; }
    [DataMember] public ulong AddedTrafficSinceLastUpdateIn { get; set; }
    [DataMember] public ulong AddedTrafficSinceLastUpdateOut { get; set; }
}
