/*
 * Values are numbered 0 to 3 in order, Disconnected first.
 */
namespace Vpn.Client.Interface.Common {
	public enum CharacterType {
		Disconnected,
		Connected,
		Connecting,
		Error
	}
}
