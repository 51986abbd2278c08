using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using Foundation.Annotations;
using Microsoft.Win32;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// The system's network adapters: listed from the network adapter class in the registry
    /// (description and driver service of each), enabled through WMI (Win32_NetworkAdapter).
    /// Failures are NetworkAdapterException.
    /// </summary>
    public static class NetworkAdapterManager
    {
        private const string AdapterClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}";

        public static IEnumerable<NetworkAdapter> EnumerateNetworkAdapters([NotNull] Func<NetworkAdapter, bool> predicate)
        {
            Check.NotNull(predicate, nameof(predicate));

            try
            {
                using (var classKey = Registry.LocalMachine.OpenSubKey(AdapterClassKey))
                {
                    return (classKey?.GetSubKeyNames() ?? new string[0]).Select(name => ReadAdapter(classKey, name)).Where(adapter => adapter != null && predicate(adapter)).ToArray();
                }
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is IOException)
            {
                throw new NetworkAdapterException(NetworkAdapterStatus.UndefinedError, e.Message, e);
            }
        }

        /// <summary>
        /// Enables each matching adapter that is disabled.
        /// </summary>
        public static void EnsureNetworkAdaptersEnabled([NotNull] Func<NetworkAdapter, bool> predicate)
        {
            Check.NotNull(predicate, nameof(predicate));

            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT DeviceID, Name, ServiceName, NetEnabled FROM Win32_NetworkAdapter"))
                using (var results = searcher.Get())
                {
                    foreach (var managementObject in results.Cast<ManagementObject>())
                    {
                        using (managementObject)
                        {
                            var adapter = new NetworkAdapter((string) managementObject["Name"], (string) managementObject["ServiceName"]);
                            if (predicate(adapter) && managementObject["NetEnabled"] is bool enabled && !enabled)
                            {
                                var result = Convert.ToUInt32(managementObject.InvokeMethod("Enable", null));
                                if (result != 0)
                                {
                                    throw new NetworkAdapterException(NetworkAdapterStatus.ActionFailed, $"Failed to enable network adapter {adapter} ({result}).");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is ManagementException || e is COMException)
            {
                throw new NetworkAdapterException(NetworkAdapterStatus.UndefinedError, e.Message, e);
            }
        }

        /// <summary>
        /// An adapter key holds its description (DriverDesc) and, under Ndi, its driver service;
        /// other subkeys (and keys the caller may not read) are skipped.
        /// </summary>
        private static NetworkAdapter ReadAdapter(RegistryKey classKey, string name)
        {
            try
            {
                using (var adapterKey = classKey.OpenSubKey(name))
                using (var ndiKey = adapterKey?.OpenSubKey("Ndi"))
                {
                    return adapterKey?.GetValue("DriverDesc") is string description
                        ? new NetworkAdapter(description, ndiKey?.GetValue("Service") as string)
                        : null;
                }
            }
            catch (SecurityException)
            {
                return null;
            }
        }
    }
}
