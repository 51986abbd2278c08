using Foundation.Annotations;
using Foundation.Common;
using Foundation.Networking.Web;
using JetBrains.Annotations;

namespace Vpn.Client.Services.UserIP
{
    /// <summary>
    /// Public IP information of the user.
    /// </summary>
    public interface IUserIPInformationService
    {
        /// <summary>
        /// Gets the user's public IP information. Or null is the information is not available.
        /// </summary>
        IIPInformation UserIPInformation { get; }

        /// <summary>
        /// Occurs when <see cref="UserIPInformation"/> is changed.
        /// </summary>
        [UsedImplicitly]
        event ValueEventHandler<IIPInformation> UserIPInformationChanged;
    }
}
