namespace Velbelor.Client.Interface
{
    /// <summary>
    /// Texts of the product's own screens.
    /// </summary>
    internal static class Localization
    {
        public static string TrialExpirationView_DeepCleaning => "Deep cleaning of your traffic";

        public static string TrialExpirationView_HighestQuality => "The highest connection quality";

        public static string TrialExpirationView_DesignedTogether => "Designed together with our users";

        public static string TrialExpirationView_5Stars => "Rated 5 stars";

        public static string TrialExpirationView_NabatKeepsPromise => "We keep our promise";
    }

    /// <summary>
    /// Log texts.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// {0} is the routine.
        /// </summary>
        public static string Error => "Unexpected error in {0}";

        /// <summary>
        /// {0} is the routine.
        /// </summary>
        public static string ErrorInRoutine => "Error in routine {0}";

        /// <summary>
        /// {0} is the link that could not be handed to the running instance.
        /// </summary>
        public static string Exception_NotThrown => "Failed to hand {0} to the running instance";
    }
}

namespace Velbelor.Client.Interface.Properties
{
    /// <summary>
    /// The character's font and the parts of its image resource keys: "Character", the state, and
    /// "Premium" for premium users (e.g. CharacterConnectedPremium).
    /// </summary>
    internal static class Resources
    {
        public static string FontName => "Segoe UI";

        public static string CharacterImageResourceKey => "Character";

        public static string ConnectedCharacterImageResourceKey => "Connected";

        public static string DisconnectedCharacterImageResourceKey => "Disconnected";

        public static string ConnectingCharacterImageResourceKey => "Connecting";

        public static string ErrorCharacterImageResourceKey => "Error";

        public static string PremiumCharacterImageResourceKey => "Premium";
    }
}
