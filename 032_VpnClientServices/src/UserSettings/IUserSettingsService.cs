/*
 * Exposes the user's connection settings as Valuable objects: protocol, automatic reconnect, IP
 * leak prevention, kill switch, the three TurnOnFor flags for hotspot and other networks, and
 * domain exclusion with its list marked not null.
 */
using Foundation.Annotations;
using Foundation.Common.Data;
using JetBrains.Annotations;

namespace Vpn.Client.Services.UserSettings
{
    public interface IUserSettingsService
    {
        Valuable<string> Protocol { get; }

        Valuable<bool> ReconnectAutomatically { get; }

        Valuable<bool> PreventIPLeaks { get; }

        Valuable<bool> KillSwitch { get; }

        Valuable<bool> TurnOnForUnsafeHotspots { get; }

        Valuable<bool> TurnOnForSafeHotspots { get; }

        Valuable<bool> TurnOnForOtherNetworks { get; }

        Valuable<bool> ExcludeDomains { get; }

        [NotNull]
        Valuable<ExcludedDomain[]> ExcludedDomainsList { get; }
    }
}
