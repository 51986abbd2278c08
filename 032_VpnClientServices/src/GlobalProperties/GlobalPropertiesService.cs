/*
 * Keeps the "user_type" global tracking property in step with the subscription's premium flag.
 * Initialize writes it once and then follows subscription changes; Dispose detaches the handler,
 * which does nothing if Initialize never ran.
 */
using System;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Tracking.Distribution.Events;
using JetBrains.Annotations;
using Vpn.Client.Infrastructure.Initialization;
using Vpn.Client.Services.Subscription;

namespace Vpn.Client.Services.GlobalProperties
{
    /// <summary>
    /// Service that calculates global properties.
    /// </summary>
    internal sealed class GlobalPropertiesService : IInitializable, IDisposable
    {
        public GlobalPropertiesService([NotNull] GlobalPropertiesEventBuilder globalPropertiesEventBuilder,
            [NotNull] ISubscriptionService subscriptionService)
        {
            Check.NotNull(globalPropertiesEventBuilder, nameof(globalPropertiesEventBuilder));
            Check.NotNull(subscriptionService, nameof(subscriptionService));

            GlobalPropertiesEventBuilder = globalPropertiesEventBuilder;
            SubscriptionService = subscriptionService;
        }

        [NotNull] private GlobalPropertiesEventBuilder GlobalPropertiesEventBuilder { get; }
        [NotNull] private ISubscriptionService SubscriptionService { get; }


        public void Dispose()
        {
            SubscriptionService.SubscriptionInfoChanged -= OnSubscriptionInfoChanged;
        }

        public void Initialize()
        {
            // The property is written before the handler is attached, so it exists even if no
            // change ever arrives.
            UpdateUserType(SubscriptionService.SubscriptionInfo.IsPremium);

            SubscriptionService.SubscriptionInfoChanged += OnSubscriptionInfoChanged;
        }

        private void OnSubscriptionInfoChanged(object sender, SubscriptionChangedEventArgs e)
        {
            // Subscription changes that keep the same user type are ignored.
            if (e.IsUserTypeChanged)
                UpdateUserType(e.Value.IsPremium);
        }

        private void AddGlobalProperty(string key, object value)
        {
            GlobalPropertiesEventBuilder.AddGlobalProperty(key, value);
        }

        private void UpdateUserType(bool isPremium)
        {
            // True maps to "premium" and false to "free". Every update uses the same key.
            AddGlobalProperty("user_type", isPremium ? "premium" : "free");
        }
    }
}
