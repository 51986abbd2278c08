using System.Runtime.Serialization;

namespace Foundation.Common.Rpc
{
    /// <summary>
    /// Traffic statistics of one user as the service reports them: the bytes received and sent on
    /// the user's connection. Declared nowhere else: it stands here, in the namespace its users
    /// import, because the service contract of this assembly carries it.
    /// </summary>
    [DataContract]
    public sealed class UserTrafficStatistics
    {
        [DataMember]
        public long Received { get; set; }

        [DataMember]
        public long Sent { get; set; }
    }
}
