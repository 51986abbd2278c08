/*
 * Adds connecting to a location and disconnecting to the connection state info; both take a reason
 * string that defaults to "m_ui", and disconnect returns a boolean result.
 */
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Vpn;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Connection
{
    public interface IConnectionService : IConnectionStateInfo
    {
        [NotNull]
        [ItemNotNull]
        Task ConnectAsync([NotNull] VpnLocation location, [NotNull] string reason = "m_ui");

        [NotNull]
        [ItemNotNull]
        Task<bool> DisconnectAsync([NotNull] string reason = "m_ui");
    }
}
