/*
 * Builds an immutable snapshot of an account's subscription, either from an RPC SubscriptionStatus
 * or, with no arguments, as a free, signed-out default allowing one device. The status constructor
 * picks the unexpired package that expires soonest for the expiration date, and derives the user
 * type and email from anonymity and package kinds. Instances compare by value: equality and the
 * hash code both use every stored value, with the email matched case-insensitively so the two stay
 * consistent.
 */
using Foundation.Annotations;
using Foundation.Common.Rpc.Subscription;
using System;
using System.Linq;

namespace Vpn.Client.Services.Subscription
{
    public sealed class SubscriptionInfo : IEquatable<SubscriptionInfo>
    {
        private readonly DateTime _expirationDate;

        public SubscriptionInfo()
        {
            UserType = UserType.Free;
            _expirationDate = default(DateTime);
            LinkedDevices = 0;
            MaxDevices = 1;
            Email = string.Empty;
        }

        public SubscriptionInfo([NotNull] SubscriptionStatus subscription)
        {
            Check.NotNull(subscription, nameof(subscription));

            // Earliest-expiring unexpired package; null when every package has expired, which
            // makes the account Free and leaves ExpirationDate at default(DateTime).
            var validSubscription = subscription.Packages
                .Where(x => !x.HasExpired)
                .OrderBy(x => x.ExpirationDate)
                .FirstOrDefault();

            // An anonymous account is always Free, even if it holds unexpired packages. An account
            // whose unexpired packages are all trials is Trial.
            UserType = subscription.IsAnonymous || validSubscription == null
                ? UserType.Free
                : subscription.Packages.Any(x => !x.HasExpired && !x.IsTrial) ? UserType.Premium : UserType.Trial;
            _expirationDate = validSubscription?.ExpirationDate ?? default(DateTime);
            LinkedDevices = subscription.DevicesUsed;
            MaxDevices = subscription.DevicesMax;
            // Anonymous accounts get an empty email, so IsSignedIn reports false for them.
            Email = subscription.IsAnonymous ? string.Empty : subscription.Login;
        }

        public UserType UserType { get; }

        public DateTime ExpirationDate => _expirationDate;

        public int LinkedDevices { get; }

        public int MaxDevices { get; }

        /// <summary>
        /// An email of only whitespace also counts as signed out.
        /// </summary>
        public bool IsSignedIn => !string.IsNullOrWhiteSpace(Email);

        public bool IsPremium => UserType == UserType.Premium;

        public string Email { get; }

        public static bool operator ==(SubscriptionInfo left, SubscriptionInfo right) => Equals(left, right);

        public static bool operator !=(SubscriptionInfo left, SubscriptionInfo right) => !Equals(left, right);

        public bool Equals(SubscriptionInfo other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return UserType == other.UserType &&
                ExpirationDate.Equals(other.ExpirationDate) &&
                LinkedDevices == other.LinkedDevices &&
                MaxDevices == other.MaxDevices &&
                string.Equals(Email, other.Email, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The as-cast yields null for any other type, so such objects compare unequal.
            var result = obj as SubscriptionInfo;

            return !(result is null) && Equals(result);
        }

        public override int GetHashCode()
        {
            // Multiply-by-397-then-XOR mixes each field in turn; unchecked lets the multiplication
            // wrap on overflow instead of throwing in checked builds.
            unchecked
            {
                var result = (int) UserType;

                result = result * 397 ^ ExpirationDate.GetHashCode();
                result = result * 397 ^ LinkedDevices;
                result = result * 397 ^ MaxDevices;
                // Hashing with the case-insensitive comparer keeps emails that differ only in
                // letter case, which Equals treats as equal, on the same hash.
                result = result * 397 ^ (Email != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Email) : 0);

                return result;
            }
        }
    }
}
