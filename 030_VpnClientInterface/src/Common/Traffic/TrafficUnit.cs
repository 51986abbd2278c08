/*
 * Declaration order runs from Bytes as 0 to PB as 5.
 */
namespace Vpn.Client.Interface.Common.Traffic {
	public enum TrafficUnit {
		Bytes,
		KB,
		MB,
		GB,
		TB,
		PB
	}
}
