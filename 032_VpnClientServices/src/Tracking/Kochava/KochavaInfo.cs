/*
 * Holds an optional app id; tracking counts as enabled only when that id is neither null nor
 * empty.
 */
namespace Vpn.Client.Services.Tracking.Kochava
{
    using System;

    using Foundation.Annotations;

    public sealed class KochavaInfo
    {
        private KochavaInfo(String kochavaAppId)
        {
            KochavaAppId = kochavaAppId;
        }

        internal String KochavaAppId { get; }

        internal Boolean IsEnabled => !String.IsNullOrEmpty(KochavaAppId);

        /// <summary>
        /// Passes null, so IsEnabled is false for the returned instance.
        /// </summary>
        public static KochavaInfo NoKochavaTracking()
        {
            return new KochavaInfo(null);
        }

        public static KochavaInfo Create(String kochavaAppId)
        {
            // The constructor is private, so this guarded factory is the only way to get an
            // enabled instance.
            Check.NotEmpty(kochavaAppId, nameof(kochavaAppId));

            return new KochavaInfo(kochavaAppId);
        }
    }
}
