namespace IpRangeUtilities
{
	using System;
	using System.Collections.Generic;
	using System.Net;

	static class IpRangeHelper
	{
		public static IEnumerable<string> GetIpRange(object startAddress, object endAddress)
		{
			string ipStart = (string)startAddress;
			string ipEnd = (string)endAddress;
			long start = IpToLong(ipStart);
			long end = IpToLong(ipEnd);
			while (end >= start)
			{
				byte maxSize = 32;
				// Shrink the prefix while start stays aligned on that block boundary.
				while (maxSize > 0)
				{
					long mask = GetSubnetMask(maxSize - 1);
					if ((start & mask) != start)
					{
						break;
					}
					maxSize--;
				}
				double x = Math.Log(end - start + 1L) / Math.Log(2.0);
				byte maxDiff = (byte)(32.0 - Math.Floor(x));
				if (maxSize < maxDiff)
				{
					maxSize = maxDiff;
				}
				yield return string.Concat(LongToIp(start), "/", maxSize.ToString());
				start += (long)Math.Pow(2.0, 32 - maxSize);
			}
		}

		public static uint ToIpv4UInt(this object address)
		{
			// Bytes are read in machine byte order, so on little-endian hosts this differs from
			// IpToLong.
			return BitConverter.ToUInt32(((IPAddress)address).GetAddressBytes(), 0);
		}

		private static long GetSubnetMask(int prefixLength)
		{
			return (long)(Math.Pow(2.0, 32.0) - Math.Pow(2.0, 32 - prefixLength));
		}

		private static string LongToIp(long value)
		{
			IPAddress iPAddress;
			if (IPAddress.TryParse(value.ToString(), out iPAddress))
			{
				return iPAddress.ToString();
			}
			return "";
		}

		private static long IpToLong(object address)
		{
			IPAddress iPAddress;
			if (IPAddress.TryParse((string)address, out iPAddress))
			{
				byte[] bytes = iPAddress.GetAddressBytes();
				return (long)bytes[0] << 24 | (long)bytes[1] << 16 | (long)bytes[2] << 8 | bytes[3];
			}
			return -1L;
		}
	}
}
