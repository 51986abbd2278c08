namespace Vpn.Client.Interface.Common
{
    /// <summary>
    /// Texts of the shared client interface that the product's screens show. Formats: the 80%
    /// and restored texts take the daily limit in MiB ({0}) and a line break ({1}); the adapter text
    /// takes the product's name ({0}).
    /// </summary>
    internal static class LocalizedResources
    {
        public static string Bandwidth_ConnectionRestoredTitle => "Your data is back";
        public static string Bandwidth_ConnectionRestoredText => "Your {0} MB of free data for today are available again.{1}Go unlimited to never run out.";
        public static string Bandwidth_Limit50ReachedTitle => "Half of today's data used";
        public static string Bandwidth_Limit50ReachedText => "You have used 50% of your free data for today.";
        public static string Bandwidth_Limit80ReachedTitle => "80% of today's data used";
        public static string Bandwidth_Limit80ReachedText => "You have used 80% of your {0} MB of free data for today.{1}Go unlimited to keep browsing.";
        public static string Bandwidth_Limit100ReachedTitle => "Today's data used up";
        public static string Bandwidth_Limit100ReachedText => "You have used all of your free data for today. Go unlimited or wait until tomorrow.";

        public static string ConnectionRating_ReasonCouldNotBeEmpty => "Please tell us what went wrong.";
        public static string ConnectionStatus_Connected => "You are protected.";
        public static string ConnectionStatus_Disconnected => "You are not protected.";
        public static string Connection_CantConnect => "Can't connect. Please try again.";
        public static string Connection_NoInternetConnection => "No internet connection.";
        public static string Connection_RepairApp => "Something went wrong. Please reinstall the application.";
        public static string Connection_ServiceConnectionFailure => "The VPN service is not available.";
        public static string Connection_TryingToConnect => "Still trying to connect...";
        public static string FirstTime_Message => "Press Connect to protect your connection.";

        public static string ExcludeDomains_DomainAlreadyExists => "This domain is already in the list.";
        public static string ExcludeDomains_InvalidDomainMessage => "Enter a valid domain, e.g. example.com.";

        public static string Link_Error_InvalidEmail => "Enter a valid email address.";
        public static string SignIn_SignedIn => "You are signed in.";
        public static string SignIn_UnableToLink => "Unable to link this device. Please try again.";
        public static string SignOut_SignedOut => "You are signed out.";
        public static string SignOut_FailedToSignOut => "Unable to sign out. Please try again.";

        public static string Notification_AdapterError => "The VPN adapter failed.";
        public static string Notification_AdapterHardwareIsDisabled => "The network hardware is disabled.";
        public static string Notification_AdapterIsBusy => "The VPN adapter is busy.";
        public static string Notification_AdapterIsDisabled => "The VPN adapter is disabled.";
        public static string Notification_AdapterNotFound => "The VPN adapter was not found. Please reinstall {0}.";
        public static string Notification_IpCollision => "Your network uses the VPN's addresses.";
        public static string Notification_LocationUnavailable => "This location is not available now.";
        public static string Notification_ProtocolError => "Can't connect with this protocol.";
        public static string Notification_Settings => "Settings";
        public static string Notification_UpdateReady => "An update is ready and is being installed.";

        public static string SelectVl_Title => "Virtual location";
    }
}
