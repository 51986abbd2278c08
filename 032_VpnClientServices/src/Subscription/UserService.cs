using System;
using Foundation.Annotations;
using Foundation.Common;

namespace Vpn.Client.Services.Subscription
{
  /// <summary>
  /// Follows the subscription service and exposes only the user type and signed-in flag. Each has
  /// its own event, raised only when that value actually changes. The starting values are copied in
  /// the constructor. Later values come from SubscriptionInfoChanged until Dispose unsubscribes.
  /// </summary>
  internal sealed class UserService : IUserService, IDisposable
  {
    #region Fields

    private readonly ISubscriptionService _subscriptionService;

    private UserType _userType;
    private bool _signedIn;

    #endregion

    #region Constructors

    public UserService([NotNull] ISubscriptionService subscriptionService)
    {
      _subscriptionService = Check.NotNull(subscriptionService, nameof(subscriptionService));

      // Copies the starting state so both properties are correct before the first change event
      // arrives.
      _userType = _subscriptionService.SubscriptionInfo.UserType;
      _signedIn = _subscriptionService.SubscriptionInfo.IsSignedIn;

      _subscriptionService.SubscriptionInfoChanged += HandleSubscriptionInfoChanged;
    }

    #endregion

    #region Event

    public event ValueEventHandler<bool> SignedInChanged;

    public event ValueEventHandler<UserType> UserTypeChanged;

    #endregion

    #region Properties

    public bool SignedIn
    {
      get { return _signedIn; }
      private set
      {
        // Setting the same value again does nothing, so SignedInChanged fires only on a real
        // change.
        if (_signedIn == value)
        {
          return;
        }

        _signedIn = value;
        SignedInChanged.SafeEmit(this, value);
      }
    }

    public UserType UserType
    {
      get { return _userType; }
      private set
      {
        // Same rule as SignedIn: UserTypeChanged fires only when the value differs.
        if (_userType == value)
        {
          return;
        }

        _userType = value;
        UserTypeChanged.SafeEmit(this, value);
      }
    }

    #endregion

    #region Public methods

    public void Dispose()
    {
      // Without this unsubscribe, the subscription service would keep this instance reachable and
      // keep calling its handler.
      _subscriptionService.SubscriptionInfoChanged -= HandleSubscriptionInfoChanged;
    }

    #endregion

    #region Event handlers

    private void HandleSubscriptionInfoChanged(object sender, ValueEventArgs<SubscriptionInfo> e)
    {
      var i = e.Value;
      // UserType is assigned before SignedIn. When both differ, UserTypeChanged is raised before
      // SignedInChanged.
      UserType = i.UserType;
      SignedIn = i.IsSignedIn;
    }

    #endregion
  }
}
