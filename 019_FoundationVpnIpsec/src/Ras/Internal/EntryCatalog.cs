/*
 * Caches the entries of one phone-book file, keyed by entry name. The constructor lists names with
 * RasEnumEntries and then reads each entry's RASENTRY with RasGetEntryProperties; both readers use
 * the same loop, which reallocates to the size the native call reports whenever it answers
 * buffer-too-small. AddVpnEntry writes a fixed IKEv2 VPN definition with RasSetEntryProperties,
 * reads it back and caches it. TryGetEntry answers only from the cache, and RemoveEntry deletes
 * from the file first and from the cache after.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using Foundation.Annotations;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Enums;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Structures;

namespace Foundation.Vpn.Ipsec.Ras.Internal;

internal sealed class EntryCatalog : IEntryCatalog
{
    /// <summary>
    /// RAS result meaning the supplied buffer was too small; the size argument then holds the
    /// needed byte count.
    /// </summary>
    private const int ErrorBufferTooSmall = 603;

    private readonly string _phoneBookPath;
    /// <summary>
    /// Uses the default string comparer, so lookups are case-sensitive, and changes made to the
    /// phone book outside this instance are not seen here.
    /// </summary>
    private readonly Dictionary<string, RASENTRY> _entries;

    public EntryCatalog(string phoneBookPath)
    {
        Check.NotEmpty(phoneBookPath, nameof(phoneBookPath));

        _phoneBookPath = phoneBookPath;
        _entries = new Dictionary<string, RASENTRY>();

        foreach (var rasEntry in GetEntryNames(phoneBookPath))
        {
            var entry = GetEntryProperties(phoneBookPath, rasEntry.name);
            // Dictionary.Add throws ArgumentException if the same name were enumerated twice.
            _entries.Add(rasEntry.name, entry);
        }
    }

    private static RASENTRYNAME[] GetEntryNames(string phoneBookPath)
    {
        var rasEntryNameSize = Marshal.SizeOf(typeof(RASENTRYNAME));
        // Starts with room for one RASENTRYNAME; RasEnumEntries updates it by reference, so a
        // retry allocates the reported size.
        var entryNameSize = new IntPtr(rasEntryNameSize);
        var numEntries = IntPtr.Zero;

        while (true)
        {
            var entryNameArray = new RASENTRYNAME { size = rasEntryNameSize };
            var lpRasEntry = Marshal.AllocHGlobal(entryNameSize);
            try
            {
                Marshal.StructureToPtr(entryNameArray, lpRasEntry, true);
                // The first argument is a reserved pointer and is passed as zero.
                var ret = NativeMethods.RasEnumEntries(IntPtr.Zero, phoneBookPath, lpRasEntry, ref entryNameSize, ref numEntries);

                if (ret != (int) RasErrors.SUCCESS)
                {
                    if (ret == ErrorBufferTooSmall)
                    {
                        // The finally frees the old buffer before the next pass allocates one of
                        // the new size.
                        continue;
                    }

                    throw RasErrorHelper.CreateRasException(ret);
                }

                var entryCount = numEntries.ToInt32();
                // With zero entries the buffer is not read and an empty array is returned.
                return entryCount > 0 ? lpRasEntry.CreateArrayOfUnmanagedStructures<RASENTRYNAME>(rasEntryNameSize, entryCount) : new RASENTRYNAME[0];
            }
            finally
            {
                Marshal.FreeHGlobal(lpRasEntry);
            }
        }
    }

    private static RASENTRY GetEntryProperties(string phoneBookPath, string entryName)
    {
        var entryInfoSize = Marshal.SizeOf(typeof(RASENTRY));
        // Same grow-and-retry pattern as GetEntryNames, starting at one RASENTRY.
        var entryInfoSizeArray = new IntPtr(entryInfoSize);

        while (true)
        {
            var entryInfo = new RASENTRY { size = entryInfoSize };
            var buf = Marshal.AllocHGlobal(entryInfoSizeArray);
            try
            {
                Marshal.StructureToPtr(entryInfo, buf, true);
                // The last two arguments are zero, so no device information is requested.
                var ret = NativeMethods.RasGetEntryProperties(
                    phoneBookPath,
                    entryName,
                    buf,
                    ref entryInfoSizeArray,
                    IntPtr.Zero,
                    IntPtr.Zero);

                if (ret != (int) RasErrors.SUCCESS)
                {
                    if (ret == ErrorBufferTooSmall)
                    {
                        continue;
                    }

                    throw RasErrorHelper.CreateRasException(ret);
                }

                // Only the fixed RASENTRY layout is read from the buffer, even when the call asked
                // for a larger one.
                return (RASENTRY) Marshal.PtrToStructure(buf, typeof(RASENTRY));
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }
    }

    public IEntry AddVpnEntry(string profileName, string deviceName, string serverAddress)
    {
        Check.NotEmpty(profileName, nameof(profileName));
        Check.NotEmpty(deviceName, nameof(deviceName));
        Check.NotEmpty(serverAddress, nameof(serverAddress));

        var cb = Marshal.SizeOf(typeof(RASENTRY));
        // Describes a VPN entry that uses IKEv2 only, requires data encryption and EAP, and dials
        // serverAddress through phoneNumber. Every address field is filled with the bytes of
        // IPAddress.Any or IPAddress.IPv6Any, redials up to 3 times with a 60 second pause, and id
        // is Guid.Empty.
        var entry = new RASENTRY
                    {
                            size = cb, 
                            autoDialDll = string.Empty, 
                            autoDialFunc = string.Empty, 
                            areaCode = string.Empty, 
                            channels = 0, 
                            countryCode = 0, 
                            countryId = 0, 
                            customAuthKey = 0, 
                            customDialDll = string.Empty, 
                            deviceName = deviceName, 
                            deviceType = "vpn", 
                            dialExtraPercent = 0, 
                            dialExtraSampleSeconds = 0, 
                            dialMode = 0, 
                            dnsAddress = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() }, 
                            dnsAddressAlt = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() }, 
                            encryptionType = RasEncryptionType.Require, 
                            entryType = RasEntryType.Vpn, 
                            frameSize = 0, 
                            framingProtocol = 1, 
                            hangUpExtraPercent = 0, 
                            hangUpExtraSampleSeconds = 0, 
                            id = Guid.Empty, 
                            idleDisconnectSeconds = 0, 
                            address = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() }, 
                            networkProtocols = RASNP.IP, 
                            options = RASEO.RequireDataEncryption | RASEO.RequireEap, 
                            phoneNumber = serverAddress, 
                            script = string.Empty, 
                            subentries = 0, 
                            vpnStrategy = RasVpnStrategy.IkeV2Only, 
                            winsAddress = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() }, 
                            winsAddressAlt = new RASIPADDR { addr = IPAddress.Any.GetAddressBytes() }, 
                            x25Address = string.Empty, 
                            x25Facilities = string.Empty, 
                            x25PadType = string.Empty, 
                            x25UserData = string.Empty, 
                            options2 = RASEO2.DoNotNegotiateMultilink | RASEO2.Internet | RASEO2.UseTypicalSettings | RASEO2.DisableClassBasedStaticRoute, 
                            options3 = 0, 
                            dnsSuffix = string.Empty, 
                            tcpWindowSize = 0, 
                            prerequisitePhoneBook = string.Empty, 
                            prerequisiteEntryName = string.Empty, 
                            redialCount = 3, 
                            redialPause = 60, 
                            ipv4InterfaceMetric = 0, 
                            ipv6DnsAddress = new RASIPV6ADDR { addr = IPAddress.IPv6Any.GetAddressBytes() }, 
                            ipv6DnsAddressAlt = new RASIPV6ADDR { addr = IPAddress.IPv6Any.GetAddressBytes() }, 
                            ipv6InterfaceMetric = 0, 
                            ipv6Address = new RASIPV6ADDR { addr = IPAddress.IPv6Any.GetAddressBytes() }, 
                            ipv6PrefixLength = 0, 
                            networkOutageTime = 0
                    };
        var buf = Marshal.AllocHGlobal(cb);
        try
        {
            Marshal.StructureToPtr(entry, buf, true);
            // RasSetEntryProperties writes the entry under profileName in this phone book; if it
            // fails nothing is cached.
            RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasSetEntryProperties(_phoneBookPath, profileName, buf, cb, IntPtr.Zero, 0));
            // The entry is read back so the cache and the returned Entry carry the id that RAS
            // stored, not the Guid.Empty that was written.
            var newEntry = GetEntryProperties(_phoneBookPath, profileName);
            // If profileName is already cached, Add throws after the phone book has already been
            // written.
            _entries.Add(profileName, newEntry);
            return new Entry(newEntry.id, profileName, _phoneBookPath);
        }
        finally
        {
            Marshal.FreeHGlobal(buf);
        }
    }

    public bool TryGetEntry(string profileName, out IEntry entry)
    {
        Check.NotEmpty(profileName, nameof(profileName));

        if (_entries.TryGetValue(profileName, out var rasEntry))
        {
            // A new Entry is built on each successful lookup; only the cached RASENTRY is shared.
            entry = new Entry(rasEntry.id, profileName, _phoneBookPath);
            return true;
        }

        entry = null;
        return false;
    }

    public void RemoveEntry(string profileName)
    {
        Check.NotEmpty(profileName, nameof(profileName));

        // The cache changes only after the native delete succeeds, and Remove on a name that is
        // not cached does nothing.
        RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasDeleteEntry(_phoneBookPath, profileName));
        _entries.Remove(profileName);
    }
}
