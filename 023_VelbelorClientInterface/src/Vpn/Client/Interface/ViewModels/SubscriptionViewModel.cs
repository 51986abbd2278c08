namespace Vpn.Client.Interface.ViewModels
{
    /// <summary>
    /// Navigation parameters of the subscription screen.
    /// </summary>
    internal static class SubscriptionViewModel
    {
        /// <summary>
        /// The key of the choice (an UpdateLocationTarget) that sent a free user to the screen.
        /// </summary>
        public const string TargetLocation = "TargetLocation";

        /// <summary>
        /// What led to the screen (the "Source" parameter).
        /// </summary>
        public enum Source
        {
            General,
            Bandwidth
        }
    }
}
