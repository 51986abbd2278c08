using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Support
{
    /// <summary>
    /// Ways to reach customer support.
    /// </summary>
    public interface ISupportService
    {
        /// <summary>
        /// Open the email tool for send email to support with default parameters
        /// </summary>
        void SendEmail();

        /// <summary>
        /// Contact support center of the provider
        /// </summary>
        [UsedImplicitly]
        void ContactSupport();
    }
}
