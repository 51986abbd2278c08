/*
 * Supplies the dates that control the privacy policy update popup, which applies only on the first
 * run after an update. The dates come from a Quirks entry when one is present, otherwise from an
 * experiment in the subscription configuration. The constructor starts fetching that configuration
 * in the background and publishes it through a TaskCompletionSource that queries await. Every
 * result also carries the last shown time that SetPrivacyPolicyPopupShown persists, or MinValue if
 * it was never recorded.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Debugging;
using Foundation.Common.Diagnostics;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Serialization;
using Foundation.Common.Threading;
using Vpn.Client.Services.FirstRun;
using Vpn.Client.Services.Subscription;

namespace Vpn.Client.Services.PrivacyPolicyUpdate
{
    internal sealed class PrivacyPolicyUpdateService : IPrivacyPolicyUpdateService
    {
        private const string PrivacyPolicyLastShownKey = "PrivacyPolicyUpdatePopupLastShown";
        private const string PrivacyPolicyUpdateExperimentKey = "privacy_policy_update";

        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Completed exactly once, with either the fetched configuration or the fetch error, and
        /// never reset. Every query awaits this same result.
        /// </summary>
        private readonly TaskCompletionSource<SubscriptionConfiguration> _configurationTcs =
            new TaskCompletionSource<SubscriptionConfiguration>();

        public PrivacyPolicyUpdateService(IDataContainer dataContainer, IFirstRunService firstRunService,
            ISubscriptionServiceInternal subscriptionService)
        {
            DataContainer = Check.NotNull(dataContainer, nameof(dataContainer));
            FirstRunService = Check.NotNull(firstRunService, nameof(firstRunService));
            SubscriptionService = Check.NotNull(subscriptionService, nameof(subscriptionService));

            // Fetching the configuration on application start.
            Task.Run(InvalidateSubscriptionConfiguration);
        }

        private IDataContainer DataContainer { get; }

        private IFirstRunService FirstRunService { get; }

        private ISubscriptionServiceInternal SubscriptionService { get; }

        public void SetPrivacyPolicyPopupShown()
        {
            try
            {
                // Stores the current UTC time. Both a false result and an exception are only
                // logged.
                if (!DataContainer.TryWrite(PrivacyPolicyLastShownKey, DateTimeOffset.UtcNow))
                {
                    Logger.Error("Failed to update last disconnected upsell notification date.");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to update last disconnected upsell notification date.");
            }
        }

        public async Task<PrivacyPolicyUpdateInfo> QueryPrivacyPolicyUpdateInfo()
        {
            // Outside the first run after an update this returns Default without touching storage
            // or the configuration.
            if (!FirstRunService.FirstRunAfterUpdate)
            {
                return PrivacyPolicyUpdateInfo.Default;
            }

            try
            {
                DateTimeOffset lastShown;
                if (!DataContainer.TryRead(PrivacyPolicyLastShownKey, out lastShown))
                {
                    // MinValue stands for "never shown".
                    lastShown = DateTimeOffset.MinValue;
                }

                // A Quirks entry takes priority over the experiment and avoids waiting for the
                // configuration fetch.
                var info = Quirks.Instance.Get<PrivacyPolicyUpdateInfoRaw>(PrivacyPolicyUpdateExperimentKey);
                if (info.Value != null)
                {
                    // Both timestamps are Unix seconds.
                    var enablePopup = Chrono.FromUnixTimeSeconds(info.Value.EnablePopupTimestamp);
                    var policyEffective = Chrono.FromUnixTimeSeconds(info.Value.PolicyEffectiveTimestamp);
                    return new PrivacyPolicyUpdateInfo(enablePopup, policyEffective, lastShown);
                }

                await ContextEx.SwitchToThreadPool(false);

                // Waits for the background fetch. A failed fetch rethrows here, is caught below,
                // and yields Default.
                var configuration = await _configurationTcs.Task;
                var experiment = configuration.FeatureHint?.Experiments?.FirstOrDefault(x =>
                    x.Key == PrivacyPolicyUpdateExperimentKey);
                if (experiment == null)
                {
                    Logger.Info(CultureInfo.InvariantCulture, $"There is no experiment with key '{PrivacyPolicyUpdateExperimentKey}'.");
                    // A missing experiment gives MinValue dates plus the real last-shown time,
                    // which differs from returning Default.
                    return new PrivacyPolicyUpdateInfo(DateTimeOffset.MinValue, DateTimeOffset.MinValue, lastShown);
                }

                // The experiment's value is JSON in the same raw shape as the Quirks entry.
                var raw = ObjectFormatter.FromJson<PrivacyPolicyUpdateInfoRaw>(experiment.Value);
                var enablePopupTimestamp = Chrono.FromUnixTimeSeconds(raw.EnablePopupTimestamp);
                var policyEffectiveTimestamp = Chrono.FromUnixTimeSeconds(raw.PolicyEffectiveTimestamp);
                return new PrivacyPolicyUpdateInfo(enablePopupTimestamp, policyEffectiveTimestamp, lastShown);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to acquire privacy policy update information.");
                ExceptionPolicy.ReportException(e);
                return PrivacyPolicyUpdateInfo.Default;
            }
        }

        private async Task InvalidateSubscriptionConfiguration()
        {
            try
            {
                await ContextEx.SwitchToThreadPool(false);

                // try updating experiments
                await SubscriptionService.UpdateSubscriptionConfiguration();

                _configurationTcs.SetResult(SubscriptionService.SubscriptionConfiguration);
            }
            catch (Exception ex)
            {
                // Records the failure so that every await of the configuration task faults instead
                // of waiting forever.
                _configurationTcs.SafeSetException(ex);
            }
        }
    }
}
