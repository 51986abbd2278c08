using System.Collections.Generic;
using Foundation.Common;

namespace Foundation.Vpn.Firewall.BypassProcesses
{
    /// <summary>
    /// The user's split-tunnel setting: whether it is on and which processes (executable names)
    /// bypass the tunnel.
    /// </summary>
    public interface IBypassProcessesFirewallModuleProperties
    {
        bool Enabled { get; set; }

        IReadOnlyCollection<string> BypassProcesses { get; set; }
    }

    /// <summary>
    /// The setting as the bypass module reads it, with its change events.
    /// </summary>
    internal interface IBypassProcessesFirewallModulePropertiesInternal : IBypassProcessesFirewallModuleProperties
    {
        event ValueEventHandler<bool> EnabledChanged;

        event ValueEventHandler<IReadOnlyCollection<string>> BypassProcessesChanged;
    }
}
