using System;
using System.Threading.Tasks;
using Foundation.Analytics.GA.Builder;
using Foundation.Annotations;
using Vpn.Client.Services.Subscription;

namespace Vpn.Client.Services.Linking
{
    /// <summary>
    /// Account sign-in and linking this device to a user's subscription.
    /// </summary>
    public interface ILinkingService
    {
        /// <summary>
        /// Perform sign-in; returns new subscription info on success.
        /// </summary>
        Task<SubscriptionInfo> SignIn(string email, string password);

        /// <summary>
        /// Link device with users subscription
        /// </summary>
        Task LinkDevice(string email, Action<string> trackingAction);

        /// <summary>
        /// Unlink the device from users subscription
        /// </summary>
        Task UnlinkDevice();
    }
}
