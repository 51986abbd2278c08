/*
 * Holds string keys whose text equals each constant's own identifier, because nameof yields the
 * name. For example, DeviceId is the string "DeviceId".
 */
using System.Reflection;

namespace Foundation.Sdk
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public static class SdkValueProvider
    {
        /// <summary>
        /// Renaming a constant here also changes its key text, so anything stored under the old
        /// string stops matching. Const values are copied into callers at compile time, so those
        /// callers must be rebuilt.
        /// </summary>
        public const string LanguageCodeIso2 = nameof(LanguageCodeIso2);

        public const string DeviceId = nameof(DeviceId);

        public const string IsTrafficDiverted = nameof(IsTrafficDiverted);

        public const string BlockFilterState = nameof(BlockFilterState);

        public const string SubscriptionConfiguration = nameof(SubscriptionConfiguration);

        public const string SubscriptionStatus = nameof(SubscriptionStatus);

        public const string VirtualLocation = nameof(VirtualLocation);

        public const string Protocol = nameof(Protocol);

        public const string WasConnected = nameof(WasConnected);

        public const string ReconnectAutomatically = nameof(ReconnectAutomatically);

        public const string SessionId = nameof(SessionId);

        public const string TimeZone = nameof(TimeZone);

        public const string TrafficStatisticsData = nameof(TrafficStatisticsData);

        public const string GprTopic = nameof(GprTopic);

        public const string VpnInterfaceConfiguration = nameof(VpnInterfaceConfiguration);
    }
}
