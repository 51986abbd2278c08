/*
 * Traffic counters sent in TrafficUpdate callbacks and SetMonitorOffset: current totals plus the
 * increase since the previous update, each direction unsigned.
 */
using System.Runtime.Serialization;

namespace ComLib
{
    [DataContract]
    public class TrafficInfo
    {
        [DataMember]
        public ulong CurrentTrafficIn { get; set; }
        [DataMember]
        public ulong CurrentTrafficOut { get; set; }
        [DataMember]
        public ulong AddedTrafficSinceLastUpdateIn { get; set; }
        [DataMember]
        public ulong AddedTrafficSinceLastUpdateOut { get; set; }

        public TrafficInfo()
        {

        }
    }
}
