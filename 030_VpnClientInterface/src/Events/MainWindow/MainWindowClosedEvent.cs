using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow {
	/// <summary>
	/// The main window was closed.
	/// </summary>
	public sealed class MainWindowClosedEvent : PubSubEvent {
	}
}
