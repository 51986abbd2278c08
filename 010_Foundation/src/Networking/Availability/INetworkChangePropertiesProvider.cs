/*
 * Holds the settings that decide whether network changes are reported, and for which kinds: safe
 * hotspots, unsafe hotspots and other networks.
 */
namespace Foundation.Networking.Availability
{
    public interface INetworkChangePropertiesProvider
    {
        bool IsEnabled { get; set; }

        bool TurnOnForSafeHotspots { get; set; }

        bool TurnOnForUnsafeHotspots { get; set; }

        bool TurnOnForOtherNetworks { get; set; }
    }
}
