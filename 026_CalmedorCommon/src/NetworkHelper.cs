/*
 * Resolves host names, validates IP address strings and checks whether a host is reachable by
 * timing a TCP connect. ResolveHostAsync returns the first DNS result that matches the requested
 * family. The ParseIP overloads add family checks on top of a base parser, and IsIPAddressValid
 * and ParseIPAddresses build on them. CanConnect tries port 443 and waits up to three seconds.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Calmedor.Common {
	public abstract class NetworkHelper {
		/// <param name="host"></param>
		/// <param name="family">When unspeficied result may be both IPv4 and IPv6</param>
		/// <param name="throwException">When flag is set method throws excetpion if result doesn't match required address family</param>
		public static async Task<IPAddress> ResolveHostAsync(string host,
		                        AddressFamily family = AddressFamily.Unspecified, bool throwException = true) {
			IPAddress[] addresses = await Dns.GetHostAddressesAsync(host);

			foreach (var address in addresses) {
				// Unspecified accepts whichever address DNS lists first, of either family.
				if (family == AddressFamily.Unspecified || family == address.AddressFamily) {
					return address;
				}
			}

			if (throwException) {
				throw new Exception(string.Format("Can't resolve {0} for {1}", host, family));
			}

			// IPAddress.None is the failure value when throwing is disabled.
			return IPAddress.None;
		}

		/// <param name="endpoint">When method succeeds but gives correct IP address with null endpoint, </param>
		/// <returns>True when given string is correct IP address</returns>
		public static bool ParseIP(string str, out IPAddress endpoint) {
			if (!string.IsNullOrEmpty(str)) {
				try {
					if (IPAddress.TryParse(str, out endpoint)) {
						if (endpoint.AddressFamily == AddressFamily.InterNetwork) {
							return Regex.IsMatch(str, "^\\d*\\.\\d*\\.\\d*\\.\\d*$", RegexOptions.Singleline) &&
							       !endpoint.Equals(IPAddress.Any) &&
							       !endpoint.Equals(IPAddress.Broadcast);
						}
						if (endpoint.AddressFamily == AddressFamily.InterNetworkV6) {
							// For IPv6 only :: is refused.
							return !endpoint.Equals(IPAddress.IPv6Any);
						}
					}
					return false;
				} catch {
					endpoint = null;
				}
				return false;
			}
			// A null or empty string counts as success with a null endpoint, so callers must check
			// endpoint before using it.
			endpoint = null;
			return true;
		}

		/// <param name="endpoint">When method succeeds but gives incorrect format endpoint is set to null</param>
		public static bool ParseIP(string str, out IPAddress endpoint, AddressFamily family, bool throwException = false) {
			if (ParseIP(str, out endpoint)) {
				// A null endpoint here means the input was empty. throwException only chooses the
				// result, and no exception is raised.
				if (endpoint == null) {
					return !throwException;

				} else if (family == AddressFamily.Unspecified) {
					return true;
				}
				return endpoint.AddressFamily == family;
			}
			return false;
		}

		public static bool IsIPAddressValid(string ip, AddressFamily family, bool throwException) {
			return ParseIP(ip, out IPAddress endpoint, family, throwException);
		}

		public static IPAddress[] ParseIPAddresses(string ip, string hostname, AddressFamily family) {
			// The null checks drop empty inputs, which ParseIP reports as success.
			bool hasIP = ParseIP(ip, out IPAddress endpoint, family) && endpoint != null;
			// hostname is parsed as an IP literal and is not resolved, so a name such as "server"
			// yields nothing.
			bool hasHost = ParseIP(hostname, out IPAddress host, family) && host != null;

			if (hasIP) {
				if (hasHost) {
					return new IPAddress[] {endpoint, host};
				}
				return new IPAddress[] {endpoint};
			} else {
				if (hasHost) {
					return new IPAddress[] {host};
				}
				return new IPAddress[0];
			}
		}

        /// <returns>True when connection to given address is possible, false when connection to address is not possible</returns>
		public static bool CanConnect(IPAddress address, out long? milliseconds, out IPAddress ip) {
			milliseconds = null;
			ip = IPAddress.None;

			try {
				ManualResetEventSlim connectDone = new ManualResetEventSlim();
				try {
					SocketAsyncEventArgs args = new SocketAsyncEventArgs() {
						RemoteEndPoint = new IPEndPoint(address, 443),
					};
					try {
						Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
						try {
							// Completed is raised only when the connect finishes asynchronously,
							// and it releases the wait below.
							args.Completed += (object sender, SocketAsyncEventArgs e) => {
								SafeRunner.Catch(() => connectDone.Set());
							};
							Stopwatch watch = Stopwatch.StartNew();

							// False means the connect completed synchronously, so there is no need
							// to wait.
							if (socket.ConnectAsync(args)) {
								// If the wait times out after 3000 ms, Connected stays false and
								// the method returns false.
								connectDone.Wait(3000);
							}

							if (socket.Connected) {
								watch.Stop();
								milliseconds = watch.ElapsedMilliseconds;
								// This is the local address the system chose for reaching the
								// target, not the target itself.
								ip = ((IPEndPoint) socket.LocalEndPoint).Address;
								return true;
							}
						} finally {
							if (socket != null) {
								socket.Dispose();
							}
						}
					} finally {
						if (args != null) {
							args.Dispose();
						}
					}
				} finally {
					if (connectDone != null) {
						connectDone.Dispose();
					}
				}
			} catch { }

			// Any exception, such as an unsupported family, also ends in false.
			return false;
		}
	}
}
