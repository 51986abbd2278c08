using Foundation.Common;
using Foundation.Common.Rpc;

namespace Vpn.Client.Rpc
{
    /// <summary>
    /// Traffic statistics the service pushes to the client.
    /// </summary>
    public interface IServiceManagementEvents
    {
        event ValueEventHandler<UserTrafficStatistics[]> UserTrafficChanged;
    }
}
