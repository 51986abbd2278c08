using System.Collections.Generic;
using System.Linq;
using Foundation.Common;

namespace Foundation.Vpn.Firewall.BypassProcesses
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class DefaultBypassProcessesFirewallModuleProperties : IBypassProcessesFirewallModulePropertiesInternal
    {
        private bool _enabled;
        private IReadOnlyCollection<string> _bypassProcesses = new string[0];

        public event ValueEventHandler<bool> EnabledChanged;

        public event ValueEventHandler<IReadOnlyCollection<string>> BypassProcessesChanged;

        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                EnabledChanged.SafeEmit(this, value);
            }
        }

        /// <summary>
        /// Null reads back as an empty list; assigning the same names in the same order raises no
        /// event.
        /// </summary>
        public IReadOnlyCollection<string> BypassProcesses
        {
            get => _bypassProcesses;
            set
            {
                var processes = value?.ToArray() ?? new string[0];
                if (_bypassProcesses.SequenceEqual(processes))
                {
                    return;
                }

                _bypassProcesses = processes;
                BypassProcessesChanged.SafeEmit(this, processes);
            }
        }
    }
}
