using Prism.Events;

namespace Vpn.Client.Interface.Events {
	/// <summary>
	/// Hides the tray icon, before the application shuts down.
	/// </summary>
	public sealed class HideNotifyIconEvent : PubSubEvent {
	}
}
