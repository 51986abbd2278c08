using Foundation.Annotations;
using Foundation.Common;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Subscription
{
    /// <summary>
    /// Free users are subject to the daily bandwidth limit.
    /// </summary>
    public enum UserType
    {
        Free,
        Premium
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
