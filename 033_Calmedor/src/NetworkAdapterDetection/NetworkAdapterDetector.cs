/*
 * Finds which local network adapter carries traffic to a given host. The host name is resolved,
 * turned into an IPv4 number and passed to the system route lookup. If that lookup fails with code
 * 1231, a test connection is made to the address instead. Its local endpoint address is then
 * matched against the interfaces that are up. Network change events trigger an adapter refresh.
 */
using AdapterData;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.VpnLib.Settings;
using IpRangeUtilities;
using Logging;
using NativeInterop;
using StringTable;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NetworkAdapterDetection
{
  using Configuration = Calmedor.VpnLib.Settings.Configuration;

  internal partial class NetworkAdapterDetector
  {
    private readonly Configuration configuration;
    private readonly ILogger logger;
    private long lastRefreshTimestamp;
    private object lastAdapter;
    private static readonly string[] excludedAdapterNames = new string[4]
    {
      ResourceStrings.GetString(808),
      ResourceStrings.GetString(844),
      ResourceStrings.GetString(882),
      ResourceStrings.GetString(944)
    };

    private NetworkAdapter GetAdapterForTarget(string destinationHost)
    {
      // Blocks until the asynchronous resolve finishes. The address is then reduced to the 32-bit
      // IPv4 value that the route lookup takes.
      IPAddress ip = NetworkHelper.ResolveHostAsync(destinationHost, AddressFamily.Unspecified, true).Result;
      uint destination = IpRangeHelper.ToIpv4UInt(ip);
      int interfaceIndex;
      // Zero means success, and interfaceIndex then holds the chosen interface. Any other value is
      // an error code.
      int adapterError = IpHelperApi.FindBestInterface(ref destination, out interfaceIndex);
      if (adapterError == 0)
        return new NetworkAdapter(interfaceIndex);
      using (IDisposableLogger subLogger = this.logger.GetSubLogger(ResourceStrings.GetString(502)))
      {
        subLogger.Error(string.Format(ResourceStrings.GetString(544), adapterError), null);
        // Only this code gets the fallback. A fallback result of 0 means no match and falls
        // through to the exception below.
        if (adapterError == 1231)
        {
          subLogger.Debug(ResourceStrings.GetString(634));
          interfaceIndex = GetInterfaceIndexForAddress(ip);
          if (interfaceIndex > 0)
          {
            subLogger.Debug(string.Format(ResourceStrings.GetString(704), interfaceIndex));
            return new NetworkAdapter(interfaceIndex);
          }
        }
      }
      // Reached for any nonzero code without a usable fallback, after the error has been logged.
      throw new Win32Exception(adapterError);
    }

    /// <summary>
    /// Returns 0 when the test connection fails or when no up interface owns the local address it
    /// used. Otherwise returns that interface's IPv4 index.
    /// </summary>
    private static int GetInterfaceIndexForAddress(IPAddress address)
    {
      long? latency = null;
      IPAddress localAddress = null;
      if (!NetworkHelper.CanConnect(address, out latency, out localAddress))
        return 0;
      foreach (NetworkInterface networkInterface in LoggingHelper.GetAllNetworkInterfaces().Where(i => i.OperationalStatus == OperationalStatus.Up))
      {
        IPInterfaceProperties ipProps = networkInterface.GetIPProperties();
        foreach (UnicastIPAddressInformation unicastAddress in ipProps.UnicastAddresses)
        {
          // The local address chosen for the test connection identifies the outgoing interface.
          if (unicastAddress.Address.Equals(localAddress))
            return ipProps.GetIPv4Properties().Index;
        }
      }
      return 0;
    }

    /// <summary>
    /// Event handler that passes no adapter and a fixed reason string to the refresh.
    /// </summary>
    private void OnNetworkChanged(object sender, EventArgs e) => this.RefreshNetworkAdapters(null, ResourceStrings.GetString(956));
  }
}
