/*
 * Stands in as a public network adapter that reports fixed values and does not query the system.
 * Type and speed queries return fixed zero, false, null or Unknown values, and Refresh,
 * SetInterfaceMetric and FlushArpCache do nothing. The constructor creates the only per-instance
 * state: a GUID string built from Guid.Empty and an empty address list. Name and the GUID format
 * both come from StringTable.ResourceStrings through GetLocalizedString.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceProcess;

namespace AdapterData {
    internal partial class PublicNetworkAdapter : AdapterData.VpnAdapter, Calmedor.VpnLib.IPublicNetworkAdapter, TrafficMonitoring.TrafficCounter {

        private readonly string adapterGuid;
        private readonly System.Collections.Generic.ICollection<System.Net.NetworkInformation.UnicastIPAddressInformation> unicastAddresses;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so the
        /// embedded assembly loader is ready before any code here runs.
        /// </summary>
        static PublicNetworkAdapter() {
            Bootstrap.EmbeddedAssemblyLoader.EnsureInitialized();
        }

        public PublicNetworkAdapter() {
            Bootstrap.PreparationHook.Prepare();
            System.Guid guid = System.Guid.Empty;
            // The GUID is always Guid.Empty, so only the format string from the table (id 360)
            // shapes the text; if that string is not a format Guid.ToString accepts, the
            // constructor throws FormatException.
            adapterGuid = guid.ToString((string)GetLocalizedString(360));
            // Starts empty and is never filled in this class, so callers see an empty collection
            // unless they add to it themselves.
            unicastAddresses = new System.Collections.Generic.List<System.Net.NetworkInformation.UnicastIPAddressInformation>();
        }

        internal static object GetLocalizedString(int id) {
            return StringTable.ResourceStrings.GetString(id);
        }

        public void Refresh() {
        }

        public uint GetInterfaceIndex() {
            return 0u;
        }

        public string Name {
            get {
                return ((string)GetLocalizedString(342));
            }
        }

        [SpecialName]
        public string GetAdapterGuid() {
            return adapterGuid;
        }

        public AddressLists.AddressGroups CreateStatistics() {
            return new AddressLists.AddressGroups();
        }

        [SpecialName]
        public Calmedor.ComLib.WifiInfo GetWifiInfo() {
            return null;
        }

        [SpecialName]
        public System.Collections.Generic.ICollection<System.Net.NetworkInformation.UnicastIPAddressInformation> GetUnicastAddresses() {
            // Returns the same mutable list on every call, so items a caller adds stay visible to
            // every later caller.
            return unicastAddresses;
        }

        [SpecialName]
        public System.Net.NetworkInformation.NetworkInterfaceType GetInterfaceType() {
            return System.Net.NetworkInformation.NetworkInterfaceType.Unknown;
        }

        [SpecialName]
        public bool IsVirtual() {
            return false;
        }

        public void SetInterfaceMetric(int metric) {
        }

        public void FlushArpCache() {
        }

        public string MacAddress {
            get {
                return null;
            }
        }

        public override string ToString() {
            return Name;
        }

        [SpecialName]
        public long GetSpeed() {
            return 0L;
        }

        [SpecialName]
        public long GetMaxSpeed() {
            return 0L;
        }
    }
}
