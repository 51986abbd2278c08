namespace Vpn.Client.Services.Tracking.Kochava
{
    using System;

    using Foundation.Annotations;

    /// <summary>
    /// Either no tracking (null app id) or a non-empty app id; IsEnabled tells them apart.
    /// </summary>
    public sealed class KochavaInfo
    {
        private KochavaInfo(String kochavaAppId, Uri endpoint)
        {
            KochavaAppId = kochavaAppId;
            Endpoint = endpoint;
        }

        internal String KochavaAppId { get; }

        /// <summary>
        /// Where the install is reported; null for the tracker's own address.
        /// </summary>
        internal Uri Endpoint { get; }

        internal Boolean IsEnabled => !String.IsNullOrEmpty(KochavaAppId);

        public static KochavaInfo NoKochavaTracking()
        {
            return new KochavaInfo(null, null);
        }

        /// <summary>
        /// Rejects empty ids, so a created instance is always enabled.
        /// </summary>
        public static KochavaInfo Create(String kochavaAppId)
        {
            return Create(kochavaAppId, null);
        }

        /// <summary>
        /// As <see cref="Create(String)"/>, reporting to <paramref name="endpoint"/> instead of the
        /// tracker's own address (a local tracker in tests and runs on this machine).
        /// </summary>
        public static KochavaInfo Create(String kochavaAppId, Uri endpoint)
        {
            Check.NotEmpty(kochavaAppId, nameof(kochavaAppId));

            return new KochavaInfo(kochavaAppId, endpoint);
        }
    }
}
