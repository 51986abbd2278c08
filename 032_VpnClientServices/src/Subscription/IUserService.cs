using Foundation.Annotations;
using Foundation.Common;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Subscription
{
    /// <summary>
    /// Free users are subject to the daily bandwidth limit. Trial users hold only a trial package:
    /// they are not premium (the limit and the premium-only locations stay), and they get the trial
    /// screen. Paid is the premium user who has paid (the same value as Premium).
    /// </summary>
    public enum UserType
    {
        Free,
        Premium,
        Trial,
        Paid = Premium
    }

    /// <summary>
    /// Sign-in state and account type of the current user.
    /// </summary>
    public interface IUserService
    {
        bool SignedIn { get; }
        UserType UserType { get; }
        event ValueEventHandler<UserType> UserTypeChanged;

        [UsedImplicitly]
        event ValueEventHandler<bool> SignedInChanged;
    }
}
