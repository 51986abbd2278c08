/*
 * Holds the available VPN locations and a settable current location, both marked not null, and
 * raises a separate event when either of them changes.
 */
using System.Collections.Generic;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Vpn;
using JetBrains.Annotations;

namespace Vpn.Client.Services.VirtualLocation
{
    public interface IVirtualLocationService
    {
        [NotNull]
        IReadOnlyCollection<VpnLocation> AvailableLocations { get; }

        [NotNull]
        VpnLocation CurrentLocation { get; set; }

        [UsedImplicitly]
        event ValueEventHandler<VpnLocation> CurrentLocationChanged;

        [NotNull]
        event ValueEventHandler<IReadOnlyCollection<VpnLocation>> AvailableLocationsChanged;
    }
}
