/*
 * Builds a per-machine identifier by appending property values of the first processor and first
 * disk drive, read over WMI, to the salt and hashing the combined text with SHA-256. Property
 * names come from the string table. A missing instance or an unreadable property adds nothing to
 * the text. The result therefore stays the same for the same salt while those hardware values are
 * unchanged. Every WMI class and object is disposed in finally blocks, even when reading fails.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Calmedor.Common;

namespace Calmedor.VpnLib;

public abstract class MachineId
{
    /// <summary>
    /// Generate unique id for the current machine. All subsequent requests from the same machine will generate equivalent id.
    /// </summary>
    /// <param name="salt">Used in hash calculation.</param>
    /// <returns>Hashed result of machine ID.</returns>
    public static string Generate(string salt)
    {
        ManagementClass managementClass = null;
        ManagementClass managementClass2 = null;

        StringBuilder stringBuilder;

        // A null salt is rejected, and any other salt becomes the start of the hashed text.
        if (salt == null)
        {
            throw new ArgumentNullException("salt");
        }

        stringBuilder = new StringBuilder(salt);

        try
        {
            // Cpu
            managementClass = new ManagementClass("Win32_Processor");
            // Only the first instance is used, so on machines with several processors the others
            // are ignored. FirstOrDefault yields null when there are none.
            var managementObject = managementClass.GetInstances().Cast<ManagementObject>().FirstOrDefault();
            try
            {
                if (managementObject != null)
                {
                    foreach (var prop in new[] { StringTable.ResourceStrings.GetString(1124), StringTable.ResourceStrings.GetString(1150) })
                    {
                        stringBuilder.Append(ManagementObjectToString(managementObject, prop));
                    }
                }
            }
            finally
            {
                managementObject?.Dispose();
            }
        }
        finally
        {
            managementClass?.Dispose();
        }

        try
        {
            // Disk
            managementClass2 = new ManagementClass("Win32_DiskDrive");
            // Only the first disk in WMI enumeration order contributes, so a change in that order
            // changes the resulting id.
            var managementObject2 = managementClass2.GetInstances().Cast<ManagementObject>().FirstOrDefault();
            try
            {
                if (managementObject2 != null)
                {
                    foreach (var prop in new[] { StringTable.ResourceStrings.GetString(1196) })
                    {
                        stringBuilder.Append(ManagementObjectToString(managementObject2, prop));
                    }
                }
            }
            finally
            {
                managementObject2?.Dispose();
            }
        }
        finally
        {
            managementClass2?.Dispose();
        }

        return GetStringHash(stringBuilder.ToString());
    }

    /// <summary>
    /// Any exception from reading the property yields null, which StringBuilder.Append skips. This
    /// lets one unreadable value drop out without failing the whole id.
    /// </summary>
    private static string ManagementObjectToString(ManagementObject mo, string name)
    {
        try
        {
            return Convert.ToString(mo[name]);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The hash object is disposed even if hashing throws. The text format of the result is
    /// whatever HashHelper.ComputeHash produces.
    /// </summary>
    private static string GetStringHash(string sourceValue)
    {
        string result = null;
        var sha256 = GetSha256();
        try
        {
            result = HashHelper.ComputeHash(sha256, sourceValue);
        }
        finally
        {
            sha256?.Dispose();
        }

        return result;
    }

    /// <summary>
    /// An InvalidOperationException from HashHelper.GetSha256 is rethrown as a plain Exception with
    /// a string-table message, and the original is not attached as an inner exception.
    /// </summary>
    private static HashAlgorithm GetSha256()
    {
        HashAlgorithm result;
        try
        {
            result = HashHelper.GetSha256();
        }
        catch (InvalidOperationException)
        {
            throw new Exception(StringTable.ResourceStrings.GetString(1224));
        }

        return result;
    }
}
