using Foundation.Annotations;
using Foundation.Common.Data;
using JetBrains.Annotations;
using Vpn.Client.Services.Linking;

namespace Vpn.Client.Services.ApplicationSettings
{
    public interface IApplicationSettingsService
    {
        /// <summary>
        /// Gets whether the first connection is starting or not.
        /// </summary>
        [NotNull]
        Valuable<bool> FirstTimeConnection { get; }

        /// <summary>
        /// Gets the linking status
        /// </summary>
        Valuable<DeviceLinkingStatus> LinkingStatus { [NotNull] get;  }

        /// <summary>
        /// Gets the current purchase workflow of the user.
        /// </summary>
        [NotNull]
        Valuable<string> PurchaseScreen { get; }

        /// <summary>
        /// Gets the current used email address during purchase
        /// </summary>
        Valuable<string> UserEmailAddress { [NotNull] get; }

        /// <summary>
        /// Gets a flag whether onboarding was shown to user (for old users, who didn't see it) or not.
        /// </summary>
        Valuable<bool> OnboardingShown { [NotNull] get; }
    }
}
