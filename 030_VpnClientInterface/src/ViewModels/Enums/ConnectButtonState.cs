/*
 * Numbered 0 to 2, so default value is Disconnected.
 */
namespace Vpn.Client.Interface.ViewModels.Enums {
	public enum ConnectButtonState {
		Disconnected,
		Connecting,
		Connected
	}
}
