using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow {
	/// <summary>
	/// The main window was activated.
	/// </summary>
	public sealed class MainWindowActivatedEvent : PubSubEvent {
	}
}
