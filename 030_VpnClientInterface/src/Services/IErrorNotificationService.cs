/*
 * Declares one parameterless method per error to show, so callers pick the message by choosing the
 * method and pass no details.
 */
namespace Vpn.Client.Interface.Services {
	/// <summary>
	/// Used to manage showing factored errors
	/// </summary>
	public interface IErrorNotificationService {

		void ShowNoInternetConnectionError();
		void ShowAdapterBusyError();
		void ShowAdapterDisabledError();
		void ShowAdapterRemovedError();
		void ShowHardwareDisabledError();
		void ShowAdapterError();
		void ShowIpCollisionError();
		void ShowLocationUnavailableError();
		void ShowProtocolSettingsError();
		void ShowCantConnect();
		
	}
}
