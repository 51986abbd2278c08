// Stand-in for DotRas: the enums, handle and device types vpnlib uses (values as rasapi32 defines them).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace DotRas
{
    public enum RasVpnStrategy
    {
        PptpOnly = 1,
        L2tpOnly = 3,
        SstpOnly = 5,
        SstpFirst = 6,
        IkeV2Only = 7
    }

    public enum RasPreSharedKey
    {
        None,
        Client,
        Server,
        Ddm
    }

    public enum RasEntryType
    {
        Vpn = 2
    }

    public enum RasConnectionState
    {
        OpenPort = 0,
        PortOpened = 1,
        ConnectDevice = 2,
        DeviceConnected = 3,
        AllDevicesConnected = 4,
        Authenticate = 5,
        AuthNotify = 6,
        AuthRetry = 7,
        AuthCallback = 8,
        AuthChangePassword = 9,
        AuthProject = 10,
        AuthLinkSpeed = 11,
        AuthAck = 12,
        ReAuthenticate = 13,
        Authenticated = 14,
        PrepareForCallback = 15,
        WaitForModemReset = 16,
        WaitForCallback = 17,
        Projected = 18,
        StartAuthentication = 19,
        CallbackComplete = 20,
        LogOnNetwork = 21,
        SubEntryConnected = 22,
        SubEntryDisconnected = 23,
        ApplySettings = 24,
        Interactive = 0x1000,
        RetryAuthentication = 0x1001,
        CallbackSetByCaller = 0x1002,
        PasswordExpired = 0x1003,
        InvokeEapUI = 0x1004,
        Connected = 0x2000,
        Disconnected = 0x2001
    }

    /// <summary>
    /// Device type names as RAS reports them.
    /// </summary>
    public static class RasDeviceType
    {
        public const string Vpn = "vpn";
    }

    /// <summary>
    /// A RAS connection handle; two handles are equal when they hold the same value.
    /// </summary>
    public sealed class RasHandle
    {
        internal RasHandle(IntPtr value)
        {
            Value = value;
        }

        internal IntPtr Value { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as RasHandle;
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(RasHandle a, RasHandle b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(RasHandle a, RasHandle b)
        {
            return !(a == b);
        }
    }

    public class RasDevice
    {
        internal RasDevice(string name, string deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; private set; }
        public string DeviceType { get; private set; }

        public static ReadOnlyCollection<RasDevice> GetDevices()
        {
            int size = Marshal.SizeOf(typeof(NativeMethods.RASDEVINFO));
            int cb = 0, count = 0;
            NativeMethods.RASDEVINFO[] devices;
            int result;
            do
            {
                devices = new NativeMethods.RASDEVINFO[Math.Max(1, cb / size)];
                devices[0].size = size;
                cb = devices.Length * size;
                result = NativeMethods.RasEnumDevices(devices, ref cb, ref count);
            } while (result == NativeMethods.ERROR_BUFFER_TOO_SMALL);
            NativeMethods.Check(result);
            return devices.Take(count).Select(d => new RasDevice(d.deviceName, d.deviceType)).ToList().AsReadOnly();
        }
    }

    public class RasConnectionStatus
    {
        internal RasConnectionStatus(RasConnectionState state)
        {
            ConnectionState = state;
        }

        public RasConnectionState ConnectionState { get; private set; }
    }
}
