/*
 * Wraps one system network interface, exposing its identity, addresses, wireless details and IPv4
 * byte counters, and changes its DNS servers and ARP cache. Each constructor picks the interface
 * and stores a delegate that later finds the matching WMI Win32_NetworkAdapterConfiguration
 * instance; ApplyDnsServers runs it on demand. Several operations call RefreshInterface first,
 * which swaps the cached NetworkInterface for a fresh one with the same Id, so index and property
 * reads see current state. DNS changes go through WMI, external commands or the registry,
 * depending on DHCP state and address family. Registry address reads fall back to empty lists on
 * failure.
 */
using Calmedor.Common;
using Calmedor.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using Calmedor.ComLib;
using Calmedor.VpnLib;
using System.Net.Sockets;
using AddressLists;
using NativeInterop;
using InterfaceIndex;
using Logging;
using RegistryTools;
using ProcessRunner;
using Routing;
using TrafficMonitoring;
using VpnNetworkTools;
using WlanScanner;
using StringTable;
using LogLevel = VpnNetworkTools.LogLevel;

namespace AdapterData
{
	internal partial class NetworkAdapter : VpnAdapter, IPublicNetworkAdapter, TrafficCounter
	{
		private readonly ILogger log = LoggerFactory.Get("PublicNetworkAdapter");
		/// <summary>
		/// Snapshot that every property reads from; RefreshInterface replaces it, so values can
		/// change between calls.
		/// </summary>
		private NetworkInterface networkInterface;
		/// <summary>
		/// Evaluated on each ApplyDnsServers call rather than at construction, so the WMI lookup
		/// reflects the adapter's state at that moment.
		/// </summary>
		private readonly Func<ManagementObject> mByIdFunc;

		internal NetworkAdapter(int id)
		{
			// Matches by interface index and takes the first hit; with no match the constructor
			// throws.
			networkInterface = (from z in LoggingHelper.GetAllNetworkInterfaces()
								where InterfaceIndexHelper.GetInterfaceIndex(z) == id
								select z).FirstOrDefault();

			if (networkInterface == null)
			{
				throw new ArgumentException(string.Format("Network interface with id {0} doesn't exist", id));
			}

			// FindConfigFor refreshes the interface and matches WMI by the index current at call
			// time.
			mByIdFunc = () => FindConfigFor(this);
		}

		internal NetworkAdapter(NetworkInterface[] interfaces, string id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}

			// A caller may pass either the Id or the display Name; the first match in array order
			// wins.
			networkInterface = (from z in interfaces
								where z.Id == id || z.Name == id
								select z).FirstOrDefault();

			if (networkInterface == null)
			{
				throw new ArgumentException(string.Format("Network interface with id {0} doesn't exist", id));
			}

			mByIdFunc = () => FindConfigFor(this);
		}

		internal NetworkAdapter(string ip, string name)
		{
			if (ip == null)
			{
				throw new ArgumentNullException("ip");
			}

			if (name == null)
			{
				throw new ArgumentNullException(GetStringResource(7496));
			}

			IEnumerable<NetworkInterface> nics = LoggingHelper.GetAllNetworkInterfaces();
			networkInterface = (from z in nics
								where z.Name == name
								select z).FirstOrDefault();

			if (networkInterface == null)
			{
				throw new ArgumentException(string.Format("Network interface {0} doesn't exist", name));
			}

			// Unlike the other constructors, the WMI match compares SettingID with the ip
			// argument, so ApplyDnsServers finds a configuration only when ip holds that SettingID
			// string.
			mByIdFunc = () => FindWmiInstance("Win32_NetworkAdapterConfiguration",
							   o => Convert.ToString(o["SettingID"]) == ip);
		}

		internal NetworkAdapter(NetworkInterface @interface)
		{
			if (@interface == null)
			{
				throw new ArgumentNullException("interface");
			}
			if (@interface.NetworkInterfaceType == NetworkInterfaceType.Ppp)
			{
				throw new ArgumentException("network interfaces of type 'Point to Point protocol' are not supported");
			}

			networkInterface = @interface;
			mByIdFunc = () => FindConfigFor(this);
		}

		public WifiInfo WirelessInfo
		{
			get
			{
				// Non-wireless adapters return null without a query; Guid.Parse throws
				// FormatException if Id is not GUID text.
				return (InterfaceType == NetworkInterfaceType.Wireless80211) ? WlanApi.GetConnectedWifi(Guid.Parse(Id)) : null;
			}
		}

		public string MacAddress
		{
			get { return networkInterface.GetPhysicalAddress().ToString(); }
		}

		long TrafficCounter.GetTotalIn()
		{
			// Counts are IPv4-only and come from the cached snapshot, so they stay stale until
			// RefreshInterface runs.
			return networkInterface.GetIPv4Statistics().BytesReceived;
		}

		long TrafficCounter.GetTotalOut()
		{
			return networkInterface.GetIPv4Statistics().BytesSent;
		}

		public string Id
		{
			get { return networkInterface.Id; }
		}

		public string Name
		{
			get { return networkInterface.Name; }
		}

		public NetworkInterfaceType InterfaceType
		{
			get { return networkInterface.NetworkInterfaceType; }
		}

		internal ICollection<IPAddress> GetDhcpServerAddresses()
		{
			try
			{
				// Any exception gives an empty list, so callers cannot tell a failure from an
				// adapter with no DHCP servers.
				return networkInterface.GetIPProperties().DhcpServerAddresses;
			}
			catch (Exception)
			{
				return new List<IPAddress>();
			}
		}

		public bool HasGlobalIpv6Address()
		{
			// Only link-local IPv6 is excluded: fe80::1 does not count, while 2001:db8::1 makes
			// this true.
			return GetUnicastAddresses().Any(_ => _.Address.AddressFamily == AddressFamily.InterNetworkV6 && _.Address.IsIPv6LinkLocal == false);
		}

		public ICollection<UnicastIPAddressInformation> GetUnicastAddresses()
		{
			try
			{
				return networkInterface.GetIPProperties().UnicastAddresses;
			}
			catch (Exception)
			{
				return new List<UnicastIPAddressInformation>();
			}
		}

		internal bool HasIPv4Properties()
		{
			// Any exception while reading properties is reported as false.
			return SafeRunner.Catch(() => networkInterface.GetIPProperties().GetIPv4Properties() != null, false);
		}

		internal bool HasIPv6Properties()
		{
			return SafeRunner.Catch(() => networkInterface.GetIPProperties().GetIPv6Properties() != null, false);
		}

		public AddressGroups GetAddressSettings()
		{
			AddressGroups result = new AddressGroups();

			// Slot order: first and second hold IPv4 primary and secondary lists, third and fourth
			// hold the IPv6 ones.
			result.GetFirstAddresses().AddRange(ReadPrimaryAddresses(RouteFlags.IPv4));
			result.GetSecondAddresses().AddRange(ReadSecondaryAddresses(RouteFlags.IPv4));
			result.GetThirdAddresses().AddRange(ReadPrimaryAddresses(RouteFlags.IPv6));
			result.GetFourthAddresses().AddRange(ReadSecondaryAddresses(RouteFlags.IPv6));

			return result;
		}

		internal bool AreDnsAddressesValid(IPAddress[] addresses, RouteFlags flags)
		{
			string text;
			// Any flag other than IPv6 is treated as IPv4.
			IPAddress any = (flags == RouteFlags.IPv6) ? IPAddress.IPv6Any : IPAddress.Any;

			if (addresses.IsEmptyOrWithNulls() || !addresses.All(z => !Equals(z, any)))
			{
				return false;
			}

			text = ((flags == RouteFlags.IPv6) ? "v6" : "v4");
			// The command's result is not checked before the servers are applied.
			ProcessRunnerHelper.RunProcess(GetStringResource(7706) + text + GetStringResource(7730), log);

			// True only means the input passed validation; ApplyDnsServers logs failures instead
			// of throwing.
			ApplyDnsServers(addresses.Select(_ => _.ToString()).ToArray<string>(), flags);

			return true;
		}

		internal void ApplyDnsServers(string[] servers, RouteFlags flags)
		{
			ManagementObject searchForInstance;

			try
			{
				// A lookup exception becomes null, which is then thrown and caught below, so every
				// failure ends as one warning.
				searchForInstance = SafeRunner.Catch<ManagementObject>(() => mByIdFunc(), null);

				if (searchForInstance == null)
				{
					throw new Exception("Can't get Win32 WMI instance for interface ");
				}

				try
				{
					// With DHCP on, IPv4 goes through WMI and IPv6 through commands; with DHCP
					// off, either family is written to the registry.
					if (Convert.ToBoolean(searchForInstance["DHCPEnabled"]))
					{
						if (flags == RouteFlags.IPv4)
						{
							SetStaticDns(searchForInstance, servers);
						}
						else if (servers.IsEmptyOrWithNulls())
						{
							ProcessRunnerHelper.RunProcess(GetStringResource(7882) + ToCommandArgument(Name) + GetStringResource(7948), log);
						}
						else
						{
							// Scope suffixes are removed before de-duplication, so addresses
							// differing only in suffix collapse into one, keeping first-seen
							// order.
							List<string> list = servers.Select(StripScopeId).Distinct().ToList();

							ProcessRunnerHelper.RunProcess(string.Concat(new string[]
							{
								GetStringResource(7882),
								ToCommandArgument(Name),
								GetStringResource(7988),
								ToCommandArgument(list[0]),
								GetStringResource(8010)
							}), log);

							// The first server is set by the command above; each later one is
							// added with position i + 1, so list[1] gets position 2.
							for (int i = 1; i < list.Count; i++)
							{
								ProcessRunnerHelper.RunProcess(string.Format(GetStringResource(8054), ToCommandArgument(Name), ToCommandArgument(list[i]), i + 1), log);
							}
						}
					}
					else
					{
						RegistryHelper.WriteRegistryValue(Id, servers, flags);
					}
				}
				finally
				{
					// Disposed even when a command or WMI call throws.
					searchForInstance.Dispose();
				}
			}
			catch (Exception exc)
			{
				log.Warn(string.Format("{0}: Unable to set ip: {1}", Name, exc));
			}
		}

		public void LogAdapterIndex(int pingCount)
		{
			log.Debug(string.Format("({0} times) Pinging the gateway {1}", pingCount, networkInterface.Name));
			// The name is stripped of shell-special characters before it is placed in the command.
			ProcessRunnerHelper.RunProcess(string.Format(GetStringResource(8300), ToCommandArgument(networkInterface.Name), pingCount), log);
		}

		public uint GetInterfaceIndex()
		{
			return InterfaceIndexHelper.GetInterfaceIndex(networkInterface);
		}

		public void FlushArpCache()
		{
			RefreshInterface();

			uint index = GetInterfaceIndex();

			// Index 0 is treated as unresolved, and the native flush is skipped.
			if (index == 0u)
			{
				log.Warn("Flushing ARP cache");
				return;
			}

			// A nonzero return is a Win32 error code, which goes into the warning.
			uint status = IpHelperApi.FlushIpNetTable(index);

			if (status != 0u)
			{
				log.Warn(string.Format("ARP cache of interface {0} ({1}) flushed {2} bytes", networkInterface.Name, index, status));
			}
		}

		internal void RenewDhcpLease()
		{
			RefreshInterface();

			// If IPv6 properties are absent, this returns at once and the installer is not run.
			if (!HasIPv6Properties())
			{
				return;
			}

			log.Debug(GetStringResource(8642) + Id);
			// Runs with the adapter Id; the refresh after it makes the second check see the
			// post-install state.
			new TapAdapterInstaller(GetStringResource(8722)).RunInstallerAndLog(Id, EventCategory.Network, LogLevel.Debug);
			RefreshInterface();

			if (!HasIPv6Properties())
			{
				log.Debug("IPv6 has been disabled");
				return;
			}

			// Reached when IPv6 properties are still present after the installer ran.
			log.Warn("Unable to disable IPv6");
		}

		public override string ToString()
		{
			return Name;
		}

		public void RefreshInterface()
		{
			// The local variable shadows the field; if no interface matches, the old snapshot is
			// kept.
			NetworkInterface networkInterface = (from z in LoggingHelper.GetAllNetworkInterfaces()
												 where z.Id == Id
												 select z).FirstOrDefault<NetworkInterface>();
			if (networkInterface == null)
			{
				log.Warn("Unable to update network interface for adapter ");
				return;
			}
			this.networkInterface = networkInterface;
		}

		private List<IPAddress> ReadPrimaryAddresses(RouteFlags flags)
		{
			// One unparsable token makes the whole result empty rather than partial.
			return SafeRunner.Catch(() => RegistryHelper.ReadRegistryTokens(Id, flags).Select(new Func<string, IPAddress>(IPAddress.Parse)).ToList<IPAddress>(), new List<IPAddress>());
		}

		private List<IPAddress> ReadSecondaryAddresses(RouteFlags flags)
		{
			return SafeRunner.Catch(() => RegistryHelper.ReadRegistryTokensFromKey(Id, flags).Select(new Func<string, IPAddress>(IPAddress.Parse)).ToList<IPAddress>(), new List<IPAddress>());
		}

		private void SetStaticDns(ManagementObject configuration, string[] servers)
		{
			ManagementBaseObject methodParameters = configuration.GetMethodParameters("EnableStaticDNS");

			if (servers.IsEmptyOrWithNulls())
			{
				// An empty or null-containing array sends a null search order instead of the
				// array.
				methodParameters["DNSServerSearchOrder"] = null;
			}
			else
			{
				methodParameters["DNSServerSearchOrder"] = servers;
			}

			uint status = Convert.ToUInt32(configuration.InvokeMethod("EnableStaticDNS", methodParameters, null)["ReturnValue"]);

			// Codes 0 and 84 are not logged; any other status gives a warning but no exception.
			if (status != 0u && status != 84u)
			{
				log.Warn(string.Format("Unable to set DNS servers on interface {0}. Status code = {1}", networkInterface.Name, status));
			}
		}

		private static ManagementObject FindWmiInstance(string className, Func<ManagementObject, bool> predicate)
		{
			ManagementClass managementClass = new ManagementClass(className);
			// Scans every instance of the class and returns the first one the predicate accepts,
			// or null.
			return (from ManagementObject _ in managementClass.GetInstances().Cast<ManagementObject>()
					where predicate(_)
					select _).FirstOrDefault<ManagementObject>();
		}

		private static ManagementObject FindConfigFor(NetworkAdapter adapter)
		{
			adapter.RefreshInterface();

			uint index = adapter.GetInterfaceIndex();

			// The index is captured after the refresh, so the predicate compares against the
			// current value.
			return FindWmiInstance("Win32_NetworkAdapterConfiguration", o => Convert.ToUInt32(o[GetStringResource(27870)]) == index);
		}

		private static string StripScopeId(string address)
		{
			// Ordinal search; everything from the first separator onward is cut, and text without
			// it is returned unchanged.
			int position = address.IndexOf(GetStringResource(27864), StringComparison.Ordinal);
			return position >= 0 ? address.Remove(position) : address;
		}

		private static string ToCommandArgument(string value)
		{
			// Drops quote, ampersand, pipe, angle brackets, caret, CR and LF, e.g. Wi-Fi "2"
			// becomes Wi-Fi 2; null stays null.
			return value == null ? null : new string(value.Where(ch => "\"&|<>^\r\n".IndexOf(ch) < 0).ToArray());
		}

		private static string GetStringResource(int id)
		{
			return ResourceStrings.GetString(id);
		}
	}
}
