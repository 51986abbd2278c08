using Prism.Events;

namespace Vpn.Client.Interface.Events {
	/// <summary>
	/// The user asked to quit the application (tray menu Exit).
	/// </summary>
	public sealed class ApplicationExitEvent : PubSubEvent {
	}
}
