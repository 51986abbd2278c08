/*
 * Keeps the current subscription state and the list of products for sale, and refreshes both from
 * the API. The constructor gets the last stored status and configuration from the value-provider
 * catalog, so SubscriptionInfo and AvailableProducts have values right away. It then starts two
 * background refreshes. Each refresh first writes the fetched value back to its store and only
 * then sets the property that raises the change event. Overlapping calls to UpdateSubscriptionInfo
 * do not stack up. Configuration refreshes have no such guard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Backend;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Threading;
using JetBrains.Annotations;
using NLog;
using ISubscriptionService = Vpn.Client.Services.Subscription.ISubscriptionService;

namespace Vpn.Client.Services.Subscription
{
  internal sealed class SubscriptionService : ISubscriptionService, ISubscriptionServiceInternal, IDisposable
  {
    #region Constants

    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    #endregion

    #region Fields

    private readonly IValuable<SubscriptionConfiguration> _subscriptionConfiguration;
    private readonly IValuable<SubscriptionStatus> _subscriptionStatus;
    private readonly IDefaultProductsProvider _defaultProductsProvider;

    private readonly IApiClient _apiClient;

    /// <summary>
    /// Binary semaphore. UpdateSubscriptionInfo only tries it with a zero timeout, so a call made
    /// while another is running is dropped and does not wait.
    /// </summary>
    private readonly SemaphoreSlim _updateSubscriptionInfoGuard = new SemaphoreSlim(1, 1);
    private IReadOnlyCollection<ProductInfo> _availableProducts;
    private SubscriptionInfo _subscriptionInfo;

    #endregion

    #region Constructors

    public SubscriptionService(
      [NotNull] IApiClient apiClient,
      [NotNull] IValueProviderCatalog valueProviderCatalog,
      IDefaultProductsProvider defaultProductsProvider)
    {
      _apiClient = Check.NotNull(apiClient, nameof(apiClient));
      _defaultProductsProvider = Check.NotNull(defaultProductsProvider, nameof(defaultProductsProvider));

      Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));

      var subscriptionStatus = valueProviderCatalog.Get<SubscriptionStatus>("SubscriptionStatus");
      var subscriptionConfiguration = valueProviderCatalog.Get<SubscriptionConfiguration>("SubscriptionConfiguration");

      // These writable handles are where UpdateSubscriptionConfiguration and
      // UpdateSubscriptionInfo store fetched values, so later runs start from them.
      subscriptionStatus.TryGetValuable(out _subscriptionStatus);
      subscriptionConfiguration.TryGetValuable(out _subscriptionConfiguration);

      _subscriptionInfo = new SubscriptionInfo(subscriptionStatus.Value);
      _availableProducts = GetProductsOrDefault(subscriptionConfiguration.Value);

      // Fire-and-forget: the tasks are not awaited and may finish after the constructor returns.
      // Subscribers attached later still receive the events those tasks raise.
      Task.Run(UpdateSubscriptionConfiguration);
      Task.Run(UpdateSubscriptionInfo);
    }

    #endregion

    #region Events

    public event ValueEventHandler<IReadOnlyCollection<ProductInfo>> AvailableProductsChanged;

    public event EventHandler<SubscriptionChangedEventArgs> SubscriptionInfoChanged;

    #endregion

    #region Properties

    public SubscriptionInfo SubscriptionInfo
    {
      get { return _subscriptionInfo; }
      private set
      {
        // SubscriptionInfoChanged is raised only when the != check reports a difference. Assigning
        // the same value again raises nothing.
        if (_subscriptionInfo != value)
        {
          var oldValue = _subscriptionInfo;
          _subscriptionInfo = value;
          OnSubscriptionInfoChanged(oldValue, value);
        }
      }
    }

    public IReadOnlyCollection<ProductInfo> AvailableProducts
    {
      get { return _availableProducts; }
      private set
      {
        // No comparison here: every assignment raises AvailableProductsChanged, even when the list
        // is the same.
        _availableProducts = value;
        OnAvailableProductsChanged(value);
      }
    }

    public SubscriptionConfiguration SubscriptionConfiguration
    {
      get { return _subscriptionConfiguration.Value; }
    }

    #endregion

    #region Public methods

    public void Dispose()
    {
      _updateSubscriptionInfoGuard.Dispose();
    }

    public async Task UpdateSubscriptionConfiguration()
    {
      // Moves the rest of the method to the thread pool, so the caller's context is not held
      // during the network call.
      await new SwitchToThreadPool();

      try
      {
        var configuration = await _apiClient.QuerySubscriptionConfiguration();
        // The store is updated before the product list is rebuilt. Subscribers to
        // AvailableProductsChanged can then already read the new SubscriptionConfiguration.
        _subscriptionConfiguration.Value = configuration;
        AvailableProducts = GetProductsOrDefault(configuration);
      }
      catch (Exception ex)
      {
        // Any failure keeps the previous configuration and products. Nothing is thrown to the
        // caller.
        Logger.Error(ex, "Failed to query subscription configuration");
      }
    }

    public async Task UpdateSubscriptionInfo()
    {
      // WaitAsync(0) returns false at once if another update holds the semaphore. That call then
      // ends without fetching and without waiting for the running update.
      if (!await _updateSubscriptionInfoGuard.WaitAsync(0))
      {
        return;
      }

      try
      {
        // The switch sits inside the try so the finally block releases the semaphore whatever
        // happens.
        await new SwitchToThreadPool();

        var subscription = await _apiClient.QuerySubscription();
        _subscriptionStatus.Value = subscription;
        SubscriptionInfo = new SubscriptionInfo(subscription);
      }
      catch (Foundation.UnifiedApi.UnifiedApiException ex)
      {
        // Only UnifiedApiException is logged and swallowed. Other exceptions reach the caller
        // after the finally block has released the semaphore.
        Logger.Error(ex, "Failed to update subscription information");
      }
      finally
      {
        _updateSubscriptionInfoGuard.Release();
      }
    }

    #endregion

    #region Non-public methods

    private IReadOnlyCollection<ProductInfo> GetProductsOrDefault(SubscriptionConfiguration configuration)
    {
      // An empty Products array falls back to the default provider. For example, zero products
      // from the server gives the default list, and three gives three ProductInfo copies.
      if (configuration.Products.Length == 0)
      {
        return _defaultProductsProvider.GetDefaultProducts();
      }

      return configuration.Products.Select(x => new ProductInfo(x)).ToArray();
    }

    private void OnAvailableProductsChanged(IReadOnlyCollection<ProductInfo> value)
    {
      AvailableProductsChanged.SafeEmit(this, value);
    }

    private void OnSubscriptionInfoChanged(
      [CanBeNull] SubscriptionInfo oldValue,
      [NotNull] SubscriptionInfo value)
    {
      SubscriptionInfoChanged.SafeInvoke(this, new SubscriptionChangedEventArgs(oldValue, value));
    }

    #endregion
  }
}
