/*
 * Feature toggles persisted under snake_case JSON keys. Crash reporting is the only flag on by
 * default, while Discord status, pre-release updates, close-while-connected notifications and
 * priority boosting start off.
 */
using Newtonsoft.Json;
using PostSharp.Patterns.Model;

namespace JaldaLin.OnionFruit.Windows.Configuration.Components
{
    [NotifyPropertyChanged]
    public class FeatureFlags
    {
        [JsonProperty("crash_reports")]
        public bool ReportCrashes { get; set; } = true;

        [JsonProperty("discord_status")]
        public bool EnableDiscordIntegration { get; set; } = false;

        [JsonProperty("beta_updates")]
        public bool InstallPreReleaseUpdates { get; set; } = false;

        [JsonProperty("notifications_on_close_while_connected")]
        public bool EnableConnectedNotificationsOnClose { get; set; } = false;

        [JsonProperty("priority_boosting")]
        public bool EnableProcessPriorityBoosting { get; set; } = false;
    }
}
