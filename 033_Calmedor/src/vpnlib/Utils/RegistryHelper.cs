using System;
using System.Linq;
using Microsoft.Win32;

namespace vpnlib.Utils
{
    internal static class RegistryHelper
    {
        private const string NewNetworkWindowOffKey = @"SYSTEM\CurrentControlSet\Control\Network\NewNetworkWindowOff";
        private const string TcpipLinkageKey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Linkage";

        /// <summary>
        /// Windows asks for the location of a new network unless the NewNetworkWindowOff key
        /// exists; false creates the key, true deletes it.
        /// </summary>
        public static void SwitchNetworkWizardEnabled(bool enabled)
        {
            if (enabled)
                Registry.LocalMachine.DeleteSubKeyTree(NewNetworkWindowOffKey, false);
            else
                Registry.LocalMachine.CreateSubKey(NewNetworkWindowOffKey).Dispose();
        }

        /// <summary>
        /// Moves the dial-up (NdisWanIp) bindings to the top of the TCP/IP binding order so the
        /// VPN's DNS servers are asked first.
        /// </summary>
        public static void FixLinkageBind()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TcpipLinkageKey, true))
            {
                var bind = key != null ? key.GetValue("Bind") as string[] : null;
                if (bind == null)
                    return;
                var wan = bind.Where(b => b.IndexOf("NdisWanIp", StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
                key.SetValue("Bind", wan.Concat(bind.Except(wan)).ToArray(), RegistryValueKind.MultiString);
            }
        }
    }
}
