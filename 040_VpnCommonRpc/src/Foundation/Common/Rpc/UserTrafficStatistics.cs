using System.Runtime.Serialization;

namespace Foundation.Common.Rpc
{
    /// <summary>
    /// Traffic statistics of one user as the service reports them. Declared nowhere else: it stands
    /// here, in the namespace its users import, because the service contract of this assembly carries
    /// it. No caller reads a member of it.
    /// </summary>
    [DataContract]
    public sealed class UserTrafficStatistics
    {
    }
}
