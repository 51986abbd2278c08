/*
 * Holds the kill switch's on/off flag and raises EnabledChanged with the new value whenever the
 * stored flag changes; a "KillSwitch" debug section can override what Enabled returns.
 */
using Foundation.Common;
using Foundation.Common.Debugging;
using JetBrains.Annotations;

namespace Foundation.Vpn.Firewall.KillSwitch
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class DefaultKillSwitchFirewallModuleProperties : IKillSwitchFirewallModulePropertiesInternal
    {
        private const string KillSwitchDebugOverridesSectionName = "KillSwitch";
        private const string EnabledDebugOverrideKey = "Enabled";

        [UsedImplicitly]
        private static readonly QuirkContainer DebugOverrides = Quirks.Instance[KillSwitchDebugOverridesSectionName];

        private bool _enabled;

        public event ValueEventHandler<bool> EnabledChanged;

        public bool Enabled
        {
            // A non-null "Enabled" override wins over the stored flag: an override of false with
            // _enabled true reads false.
            get => (bool)(DebugOverrides.Get<Bool?>(EnabledDebugOverrideKey)
                       .Value ?? (Bool)_enabled);
            set
            {
                // Compares the stored field, not the getter, so an override never blocks an event
                // or causes one.
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                EnabledChanged.SafeEmit(this, value);
            }
        }
    }
}
