namespace Velbelor.Client.Interface
{
    /// <summary>
    /// Navigation parameter keys of the product's screens.
    /// </summary>
    internal static class VelbelorNavParameterNames
    {
        /// <summary>
        /// The <see cref="Vpn.Client.Services.Bandwidth.BandwidthLimitState"/> the data allowance notice shows.
        /// </summary>
        public const string BandwidthLimit = "BandwidthLimit";

        /// <summary>
        /// Where the way to the subscription screen began (tracking notes).
        /// </summary>
        public const string SubscriptionViewModePlacement = "Notes";

        /// <summary>
        /// The <see cref="ViewModels.SubscriptionViewMode"/> the subscription screen opens in.
        /// </summary>
        public const string SubscriptionViewMode = "SubscriptionViewMode";
    }

    /// <summary>
    /// Navigation parameter keys and values shared by several screens.
    /// </summary>
    internal static class Constants
    {
        public const string ExcludedDomainsAction = "ExcludedDomains";

        /// <summary>
        /// The tracking notes (the page the user came from) of the rating and support screens.
        /// </summary>
        public const string RateViewModelPreviousPageParameterName = "Notes";

        /// <summary>
        /// Opens the rating dialog in its thanks state.
        /// </summary>
        public const string RateViewModelIsRatingFinishedParameterName = "IsThanksVisible";

        /// <summary>
        /// The purchase screen recorded when a trial starts from the carousel.
        /// </summary>
        public const string PopupOfferTrialExpiredValue = "TrialExpired";
    }

    internal static class CommonParameters
    {
        public const string NotesName = "Notes";

        /// <summary>
        /// Opens the menu with its account part expanded.
        /// </summary>
        public const string ExpandMenu = "ExpandMenu";
    }

    internal static class KnownNavigationKey
    {
        /// <summary>
        /// The screen the user came from (tracking notes).
        /// </summary>
        public const string NavigateSource = "Notes";
    }

    /// <summary>
    /// Names of tracked views.
    /// </summary>
    internal static class ViewNames
    {
        public const string TrialExpiredView = "TrialExpiredView";
    }

    internal static class PredefinedViewNames
    {
        public const string Splash = "Splash";

        public const string SecondSplash = "SecondSplash";
    }

    internal static class ClientInterfaceConstants
    {
        public const string ScreenIdPrefix = "Screen:";
    }

    /// <summary>
    /// Analytics screen views of the trial carousel.
    /// </summary>
    internal static class ScreenNames
    {
        public const string TrialExpiredSkip = "TrialExpired/Skip";

        public const string TrialExpiredStart = "TrialExpired/StartTrial";

        public const string TrialExpiredSignUpIn = "TrialExpired/SignUpIn";

        public const string TrialExpiredPrevious = "TrialExpired/Previous";

        public const string TrialExpiredNext = "TrialExpired/Next";

        public const string TrialExpiredDone = "TrialExpired/Done";
    }

    /// <summary>
    /// Analytics screen views of the welcome and privacy notice screens.
    /// </summary>
    internal static class AnalyticsScreenNames
    {
        public const string CloseApplication = "CloseApplication";

        public const string StartTrial = "StartTrial";

        public const string DeclineOffer = "DeclineOffer";

        public const string GotIt = "GotIt";

        public const string PrivacyPolicy = "PrivacyPolicy";

        public const string Blog = "Blog";
    }

    /// <summary>
    /// Analytics screen views of the excluded domains screen.
    /// </summary>
    internal static class AnalyticsConstants
    {
        public const string ScreenExcludedDomains = "Settings/ExcludedDomains";

        public const string ScreenExcludedDomainsEnabled = "Settings/ExcludedDomains/Enabled";

        public const string ScreenExcludedDomainsPrefix = "Settings/ExcludedDomains/";

        public const string AddExcludedDomainSuffix = "/Add";

        public const string ScreenProtocolChangeApply = "Settings/Protocol/Apply";

        /// <summary>
        /// {0} is the switch, {1} the screen.
        /// </summary>
        public const string UICaption = "{1}/{0}";
    }

    /// <summary>
    /// Placements and analytics screen views of the settings screens.
    /// </summary>
    internal static class EventConstants
    {
        public const string PrivacySettingsPageName = "PrivacySettings";

        public const string ExcludeDomainsPageName = "Settings/ExcludedDomains";

        public const string VpnProtocolPageName = "Settings/Protocol";

        /// <summary>
        /// {0} is the switch, {1} On or Off.
        /// </summary>
        public const string PrivacySettingsSwitchFormat = "Settings/{0}/{1}";
    }

    /// <summary>
    /// Which choice sent a free user to the subscription screen.
    /// </summary>
    internal enum UpdateLocationTarget
    {
        Location
    }
}
