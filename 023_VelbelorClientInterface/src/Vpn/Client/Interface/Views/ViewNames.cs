namespace Vpn.Client.Interface.Views
{
    /// <summary>
    /// The dashboard (home screen) navigation name; the product registers its home view under it.
    /// </summary>
    internal static class DashboardView
    {
        public const string ViewName = "DashboardView";
    }

    /// <summary>
    /// The onboarding navigation name; the product registers its onboarding view under it.
    /// </summary>
    internal static class TutorialView
    {
        public const string ViewName = "TutorialView";
    }

    /// <summary>
    /// The new privacy policy notice navigation name; the product registers its notice under it.
    /// </summary>
    internal static class NewPrivacyPolicyInformationView
    {
        public const string ViewName = "NewPrivacyPolicyInformationView";
    }
}
