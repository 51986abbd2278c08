/*
 * Holds the IP leak protection on/off flag and raises EnabledChanged with the new value when the
 * stored flag changes; a "PreventIPLeak" debug section can override what Enabled returns.
 */
using Foundation.Common;
using Foundation.Common.Debugging;
using JetBrains.Annotations;

namespace Foundation.Vpn.Firewall.PreventIPLeak
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class DefaultPreventIPLeakFirewallModuleProperties : IPreventIPLeakFirewallModulePropertiesInternal
    {
        private const string PreventIPLeakDebugOverridesSectionName = "PreventIPLeak";
        private const string EnabledDebugOverrideKey = "Enabled";

        [UsedImplicitly]
        private static readonly QuirkContainer DebugOverrides = Quirks.Instance[PreventIPLeakDebugOverridesSectionName];

        private bool _enabled;

        public event ValueEventHandler<bool> EnabledChanged;

        public bool Enabled
        {
            // A non-null "Enabled" override wins; with no override the stored flag is returned, so
            // an override of true with _enabled false reads true.
            get => (bool)(DebugOverrides.Get<Bool?>(EnabledDebugOverrideKey)
                       .Value ?? (Bool)_enabled);
            set
            {
                // Equal values return early, so setting the same value again raises no event.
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
