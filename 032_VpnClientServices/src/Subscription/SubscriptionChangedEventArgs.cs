/*
 * Event data for a subscription change, with three flags that compare the new SubscriptionInfo
 * with the old one. Each flag reads both Value and OldValue.
 */
using System;
using Foundation.Common;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Subscription
{
  public class SubscriptionChangedEventArgs : ValueChangedEventArgs<SubscriptionInfo>
  {
    #region Constructors

    public SubscriptionChangedEventArgs(
      [CanBeNull] SubscriptionInfo oldValue,
      [CanBeNull] SubscriptionInfo value)
      : base(oldValue, value)
    {

    }

    #endregion

    #region Properties

    public bool IsUserChanged
    {
      // Compares emails ordinally and ignores case, so "A@x" → "a@x" gives false, while "a@x" →
      // "b@x" gives true.
      get { return !string.Equals(Value.Email, OldValue.Email, StringComparison.OrdinalIgnoreCase); }
    }

    public bool IsUserTypeChanged
    {
      get { return Value.UserType != OldValue.UserType; }
    }

    public bool IsSignedInChanged
    {
      get { return Value.IsSignedIn != OldValue.IsSignedIn; }
    }

    #endregion
  }
}
