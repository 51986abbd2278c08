using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Vpn;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Location
{
    /// <summary>
    /// Location reported by the running connection, as opposed to the user's selection.
    /// </summary>
    public interface ICurrentLocationService
    {
        /// <summary>
        /// Gets the current location of the vpn connection as reported by the service. (Can be Auto)
        /// </summary>
        [UsedImplicitly]
        VpnLocation CurrentLocation { get; }

        /// <summary>
        /// Occurs when <see cref="CurrentLocation"/> is changed.
        /// </summary>
        [UsedImplicitly]
        event ValueEventHandler<VpnLocation> CurrentLocationChanged;
    }
}
