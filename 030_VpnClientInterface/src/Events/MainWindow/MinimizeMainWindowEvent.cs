using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow {
	/// <summary>
	/// Minimizes the main window.
	/// </summary>
	public sealed class MinimizeMainWindowEvent : PubSubEvent {
	}
}
