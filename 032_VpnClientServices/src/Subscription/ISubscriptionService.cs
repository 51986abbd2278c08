/*
 * Publishes the available products, which are marked not null, and the current subscription info,
 * which may be null, with a change event for each. It also exposes tasks that refresh the
 * subscription configuration and the subscription info. The internal interface adds the
 * subscription configuration, which can also be null, for code inside this assembly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Rpc.Subscription;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Subscription
{
    public interface ISubscriptionService
    {
        [NotNull]
        event ValueEventHandler<IReadOnlyCollection<ProductInfo>> AvailableProductsChanged;

        [UsedImplicitly]
        event EventHandler<SubscriptionChangedEventArgs> SubscriptionInfoChanged;

        [NotNull]
        IReadOnlyCollection<ProductInfo> AvailableProducts { get; }

        [CanBeNull]
        SubscriptionInfo SubscriptionInfo { get; }

        [NotNull]
        Task UpdateSubscriptionConfiguration();

        [NotNull]
        Task UpdateSubscriptionInfo();
    }

    internal interface ISubscriptionServiceInternal : ISubscriptionService
    {
        [CanBeNull]
        SubscriptionConfiguration SubscriptionConfiguration { get; }
    }
}
