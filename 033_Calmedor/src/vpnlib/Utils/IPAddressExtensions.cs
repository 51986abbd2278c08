/*
 * Treats an address collection as empty when it is null, has no items, or holds any null entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace vpnlib.Utils
{
	internal static class IPAddressExtensions
	{
		public static bool IsEmpty(this ICollection<IPAddress> addresses)
		{
			return addresses == null || addresses.Count == 0 || addresses.Any((IPAddress b) => b == null);
		}
	}
}
