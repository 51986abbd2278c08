using Prism.Events;

namespace Vpn.Client.Interface.Events {
	/// <summary>
	/// A short message for the user, shown by the main view's character.
	/// </summary>
	public sealed class NotificationMessageEvent : PubSubEvent<string> {
	}
}
