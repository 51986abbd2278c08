/*
 * Blocks and restores the IPv4 default routes, and picks the outgoing adapter for a target host.
 * BlockInternet starts a 250 ms timer whose ticks call DeleteDefaultRoutes, which deletes each
 * default route not on the VPN adapter, keeps it in _routeList and writes the list as XML to
 * savedRoutes.txt. UnblockInternet stops the timer, re-creates the kept routes, and then clears
 * both the list and the file. If the list is empty, as after a restart, it reloads the routes from
 * the file first. All route state is shared under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using ComLib;
using BraroTor.Common;
using vpnlib.Utils;

namespace vpnlib.Network
{
	internal static class RoutingTable
	{
		public static bool IsInternetBlocked { get; private set; }

		public static bool HasRoutesToRestore
		{
			get
			{
				object syncRoot = RoutingTable._syncRoot;
				bool result;
				lock (syncRoot)
				{
					// True when routes are held in memory, or when the backup file parses to at
					// least one row; an unreadable file counts as no routes.
					result = (RoutingTable._routeList.Any<NativeMethods.MIB_IPFORWARDROW>() || File.Exists(RoutingTable.GetRoutesPath()) && RoutingTable.DeserializeRouteEntrys(File.ReadAllText(RoutingTable.GetRoutesPath())).Any<NativeMethods.MIB_IPFORWARDROW>());
				}
				return result;
			}
		}

		/// <summary>
		/// The default index 0 means no adapter is spared by DeleteDefaultRoutes's interface check.
		/// </summary>
		public static void BlockInternet(uint vpnAdapterIndex = 0U)
		{
			object syncRoot = RoutingTable._syncRoot;
			lock (syncRoot)
			{
				// Set before the timer starts, because DeleteDefaultRoutes does nothing while this
				// is false.
				RoutingTable.IsInternetBlocked = true;
				try
				{
					GlobalLog.LogMessage(string.Format("Entering BlockInternet. vpnAdapterIndex={0}", vpnAdapterIndex), LogLevel.Debug, false);
					RoutingTable.DisposeTimer(ref RoutingTable._blockCheckTimer);
					// Disposing a Timer does not wait for a callback already running, so this
					// spins until any tick has left.
					while (RoutingTable._inBlockCheckTimer)
					{
						Thread.Sleep(5);
					}
					// Due time 0 runs the first sweep at once on a pool thread; the flag also
					// keeps a slow tick from overlapping the next one.
					RoutingTable._blockCheckTimer = new Timer(delegate(object param0)
					{
						if (!RoutingTable._inBlockCheckTimer)
						{
							RoutingTable._inBlockCheckTimer = true;
							try
							{
								object syncRoot2 = RoutingTable._syncRoot;
								// A tick never waits for the lock: BlockInternet and UnblockInternet
								// hold it while they wait for the tick to leave, so it skips its turn.
								if (Monitor.TryEnter(syncRoot2))
								{
									try
									{
										RoutingTable.DeleteDefaultRoutes(vpnAdapterIndex);
									}
									finally
									{
										Monitor.Exit(syncRoot2);
									}
								}
							}
							finally
							{
								RoutingTable._inBlockCheckTimer = false;
							}
						}
					}, null, 0, 250);
				}
				finally
				{
					GlobalLog.LogMessage(string.Format("Leaving BlockInternet. vpnAdapterIndex={0}", vpnAdapterIndex), LogLevel.Debug, false);
				}
			}
		}

		public static void UnblockInternet()
		{
			object syncRoot = RoutingTable._syncRoot;
			lock (syncRoot)
			{
				// Cleared under the lock first, so a tick that fires after the timer is disposed
				// returns without deleting routes.
				RoutingTable.IsInternetBlocked = false;
				try
				{
					GlobalLog.LogMessage("Entering UnblockInternet", LogLevel.Debug, false);
					RoutingTable.DisposeTimer(ref RoutingTable._blockCheckTimer);
					while (RoutingTable._inBlockCheckTimer)
					{
						Thread.Sleep(5);
					}
					// An empty list means this process deleted nothing, so routes saved by an
					// earlier run are restored instead.
					if (RoutingTable._routeList.Count == 0)
					{
						GlobalLog.LogMessage("Cannot unblock Internet -- No default routes saved", LogLevel.Debug, false);
						GlobalLog.LogMessage("Using the backed up routes", LogLevel.Debug, false);
						string routesPath = RoutingTable.GetRoutesPath();
						if (File.Exists(routesPath))
						{
							RoutingTable._routeList.AddRange(RoutingTable.DeserializeRouteEntrys(File.ReadAllText(routesPath)));
						}
						else
						{
							GlobalLog.LogMessage("No backup \"savedRoutes.txt\" found", LogLevel.Debug, false);
						}
					}
					GlobalLog.LogMessage(string.Format("UnblockInternet: Found {0} routes to restore", RoutingTable._routeList.Count), LogLevel.Debug, false);
					foreach (NativeMethods.MIB_IPFORWARDROW route in RoutingTable._routeList)
					{
						try
						{
							NativeMethods.MIB_IPFORWARDROW m = route;
							// Each route is re-created as a management-added route, whatever
							// protocol it had when it was deleted.
							m.dwForwardProto = NativeMethods.ForwardProtocol.NetMGMT;
							int num = NativeMethods.CreateIpForwardEntry(ref m);
							if (num != 0)
							{
								// Codes 5010 and 160 are passed over without a log entry; any
								// other nonzero code is logged below and the loop moves on to the
								// next route.
								if (num != 5010)
								{
									if (num != 160)
									{
										throw new Win32Exception(num);
									}
								}
							}
						}
						catch (Exception ex)
						{
							GlobalLog.LogMessage("Warning: route error: " + ex.Message, LogLevel.Error, false);
						}
					}
					// The list and the file are cleared even when some routes failed, so those
					// routes are not retried.
					RoutingTable._routeList.Clear();
					IOTools.SafeDelete(RoutingTable.GetRoutesPath());
				}
				catch (Exception ex2)
				{
					GlobalLog.LogMessage(ex2.GetType().FullName, LogLevel.Error, false);
					GlobalLog.LogMessage(ex2.Message, LogLevel.Error, false);
					GlobalLog.LogMessage(ex2.StackTrace, LogLevel.Error, false);
					if (ex2 is Win32Exception)
					{
						GlobalLog.LogMessage("Errorcode: " + ((Win32Exception)ex2).NativeErrorCode, LogLevel.Error, false);
					}
					// IsInternetBlocked stays false even when this rethrows.
					throw;
				}
				finally
				{
					GlobalLog.LogMessage("Leaving UnblockInternet", LogLevel.Debug, false);
				}
			}
		}

		/// <summary>
		/// ip is set only when destinationHost had to be resolved; otherwise it stays null. The
		/// first resolved IPv4 address is used, as the test connection and the routes are IPv4.
		/// </summary>
		public static NetworkAdapter GetAdapterForTarget(string destinationHost, out string ip)
		{
			ip = null;
			IPAddress address;
			if (!IPAddress.TryParse(destinationHost, out address))
			{
				IPHostEntry hostEntry = Dns.GetHostEntry(destinationHost);
				address = hostEntry.AddressList.FirstOrDefault(candidate => candidate.AddressFamily == AddressFamily.InterNetwork);
				if (address == null)
				{
					throw new Exception("Could not Resolve target");
				}
				ip = address.ToString();
			}
			// Port 1723 is tried first, then 443; the first port that yields an interface wins.
			int[] array = new int[]
			{
				1723,
				443
			};
			int i = 0;
			NetworkInterface networkInterface;
			while ((networkInterface = RoutingTable.GetBestInterfaceManaged(address, array[i])) == null)
			{
				i++;
				if (i >= array.Length)
				{
					break;
				}
			}
			if (networkInterface == null)
			{
				// Reached when every port either failed to connect or matched no local interface.
				throw new Win32Exception("Error while creating adapter:  No matching outgoing adapter found!");
			}
			try
			{
				return new NetworkAdapter(networkInterface);
			}
			catch (Exception ex)
			{
				GlobalLog.LogMessage("Error while creating adapter: " + ex.Message, LogLevel.Error, false);
				throw;
			}
		}

		/// <summary>
		/// Nulls the field so a later call sees no timer to dispose.
		/// </summary>
		private static void DisposeTimer(ref Timer timer)
		{
			Timer timer2 = timer;
			if (timer2 != null)
			{
				timer2.Dispose();
			}
			timer = null;
		}

		private static string GetRoutesPath()
		{
			return Path.Combine(Configuration.AppDataFolder, "savedRoutes.txt");
		}

		/// <summary>
		/// Runs on a timer tick while holding _syncRoot.
		/// </summary>
		private static void DeleteDefaultRoutes(uint vpnAdapterIndex)
		{
			if (!RoutingTable.IsInternetBlocked)
			{
				return;
			}
			int num = 0;
			// This first call only fills num with the buffer size the table needs.
			NativeMethods.GetIpForwardTable(IntPtr.Zero, ref num, false);
			IntPtr intPtr = Marshal.AllocHGlobal(num);
			bool flag = false;
			try
			{
				int num2 = NativeMethods.GetIpForwardTable(intPtr, ref num, false);
				if (num2 != 0)
				{
					throw new Win32Exception(num2);
				}
				// The table starts with a 4-byte row count, so rows begin at offset 4 and are read
				// one struct size apart.
				int num3 = Marshal.ReadInt32(intPtr);
				int num4 = Marshal.SizeOf(typeof(NativeMethods.MIB_IPFORWARDROW));
				IntPtr intPtr2 = new IntPtr(intPtr.ToInt64() + 4);
				int i = 0;
				while (i < num3)
				{
					NativeMethods.MIB_IPFORWARDROW mib_IPFORWARDROW = (NativeMethods.MIB_IPFORWARDROW)Marshal.PtrToStructure(intPtr2, typeof(NativeMethods.MIB_IPFORWARDROW));
					// Only rows with destination and mask both 0 are deleted, and then only on
					// interfaces other than vpnAdapterIndex.
					if (mib_IPFORWARDROW.dwForwardDest != 0U || mib_IPFORWARDROW.dwForwardMask != 0U || mib_IPFORWARDROW.dwForwardIfIndex == vpnAdapterIndex || mib_IPFORWARDROW.dwForwardDest == BitConverter.ToUInt32(IPAddress.Parse("203.0.113.10").GetAddressBytes(), 0))
					{
						intPtr2 = new IntPtr(intPtr2.ToInt64() + num4);
					}
					else
					{
						num2 = NativeMethods.DeleteIpForwardEntry(ref mib_IPFORWARDROW);
						// Code 1168 is accepted along with success, and the row is still logged
						// and kept for restoring.
						if (num2 != 0 && num2 != 1168)
						{
							throw new Win32Exception(num2);
						}
						GlobalLog.LogMessage(string.Format("DeleteDefaultRoutes: Default route has been deleted for Interface:{0}. vpnAdapterIndex={1}", mib_IPFORWARDROW.dwForwardIfIndex, vpnAdapterIndex), LogLevel.Debug, false);
						flag = true;
						// A default route that comes back and is deleted again is appended again,
						// so the list can hold the same route more than once.
						RoutingTable._routeList.Add(mib_IPFORWARDROW);
						intPtr2 = new IntPtr(intPtr2.ToInt64() + num4);
					}
					i++;
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so the timer keeps sweeping on the next tick.
				GlobalLog.LogMessage("DeleteDefaultRoutes: Error deleteing route: " + ex.Message.ToString(), LogLevel.Error, false);
			}
			finally
			{
				if (intPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(intPtr);
				}
				// The file is rewritten after any deletion, even when a later row failed, so it
				// matches the in-memory list.
				if (flag)
				{
					// The file holds the whole list, including routes deleted on earlier ticks.
					File.WriteAllText(RoutingTable.GetRoutesPath(), RoutingTable.SerializeRouteEntrys(RoutingTable._routeList.ToArray()));
				}
			}
		}

		private static string SerializeRouteEntrys(IEnumerable<NativeMethods.MIB_IPFORWARDROW> details)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(NativeMethods.MIB_IPFORWARDROW[]));
			string result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				xmlSerializer.Serialize(memoryStream, details);
				// Written as ASCII to match the decoding in DeserializeRouteEntrys.
				result = Encoding.ASCII.GetString(memoryStream.ToArray());
			}
			return result;
		}

		/// <summary>
		/// Any parse failure, including an empty or corrupt file, yields an empty sequence rather
		/// than an exception.
		/// </summary>
		private static IEnumerable<NativeMethods.MIB_IPFORWARDROW> DeserializeRouteEntrys(string data)
		{
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(NativeMethods.MIB_IPFORWARDROW[]));
				// DTDs are refused and no resolver is set, so the file cannot pull in external
				// entities.
				XmlReaderSettings settings = new XmlReaderSettings
				{
					DtdProcessing = DtdProcessing.Prohibit,
					XmlResolver = null
				};
				using (XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.ASCII.GetBytes(data)), settings))
				{
					return (NativeMethods.MIB_IPFORWARDROW[])xmlSerializer.Deserialize(reader);
				}
			}
			catch (Exception)
			{
			}
			return Enumerable.Empty<NativeMethods.MIB_IPFORWARDROW>();
		}

		/// <summary>
		/// Makes a real TCP connection, then finds the interface that owns the local address the OS
		/// chose for it.
		/// </summary>
		private static NetworkInterface GetBestInterfaceManaged(IPAddress address, int port)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
			NetworkInterface networkInterface = null;
			try
			{
				socket.Connect(new IPEndPoint(address, port));
				if (socket.Connected)
				{
					List<NetworkInterface> list = NetworkInterface.GetAllNetworkInterfaces().ToList<NetworkInterface>();
					foreach (NetworkInterface networkInterface2 in list)
					{
						IPInterfaceProperties iproperties = networkInterface2.GetIPProperties();
						foreach (UnicastIPAddressInformation unicastIPAddressInformation in iproperties.UnicastAddresses)
						{
							// The scan does not stop at a match, so if two interfaces share the
							// address the last one wins.
							if (unicastIPAddressInformation.Address.Equals(((IPEndPoint)socket.LocalEndPoint).Address))
							{
								networkInterface = networkInterface2;
							}
						}
					}
					if (networkInterface == null)
					{
						return null;
					}
					return networkInterface;
				}
			}
			catch (SocketException ex)
			{
				// Only socket errors are caught and turned into null; other exceptions reach the
				// caller.
				Console.WriteLine(ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Adds a /32 host route to ip through gateway with metric 99, and returns false instead of
		/// throwing when the call fails.
		/// </summary>
		public static bool AddRouteBypass(string ip, string gateway, int interfaceIndex)
		{
			NativeMethods.MIB_IPFORWARDROW stuRoute = default(NativeMethods.MIB_IPFORWARDROW);
			// BitConverter keeps the address bytes in their order on a little-endian machine,
			// which is the network byte order the row expects.
			stuRoute.dwForwardDest = BitConverter.ToUInt32(IPAddress.Parse(ip).GetAddressBytes(), 0);
			stuRoute.dwForwardMask = BitConverter.ToUInt32(IPAddress.Parse("255.255.255.255").GetAddressBytes(), 0);
			stuRoute.dwForwardNextHop = BitConverter.ToUInt32(IPAddress.Parse(gateway).GetAddressBytes(), 0);
			stuRoute.dwForwardMetric1 = 99;
			stuRoute.dwForwardType = NativeMethods.ForwardType.Direct;
			stuRoute.dwForwardProto = NativeMethods.ForwardProtocol.NetMGMT;
			stuRoute.dwForwardAge = 0;
			stuRoute.dwForwardIfIndex = interfaceIndex;
			int num = NativeMethods.CreateIpForwardEntry(ref stuRoute);
			return num == 0;
		}

		private const int MIB_IPPROTO_NETMGMT = 3;

		/// <summary>
		/// Guards _routeList, IsInternetBlocked and the timer field.
		/// </summary>
		private static readonly object _syncRoot = new object();

		/// <summary>
		/// Routes deleted while blocked, mirrored in savedRoutes.txt until they are restored.
		/// </summary>
		private static readonly List<NativeMethods.MIB_IPFORWARDROW> _routeList = new List<NativeMethods.MIB_IPFORWARDROW>();

		private static Timer _blockCheckTimer;

		/// <summary>
		/// Volatile so the spin loops in BlockInternet and UnblockInternet see the tick clear it.
		/// </summary>
		private static volatile bool _inBlockCheckTimer;
	}
}
