using System;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Rpc.Client;
using Foundation.Sdk.Features;
using JetBrains.Annotations;
using Vpn.Client.Rpc;

namespace Vpn.Client.Services.Configuration
{
    /// <summary>
    /// Provides checking service of support any of VPN product features.
    /// </summary>
    internal sealed class ClientFeatureManager : IFeatureManager, IDisposable
    {
        private readonly IServiceManagement _serviceManagement;

        public ClientFeatureManager([NotNull] IServiceManagement serviceManagement)
        {
            Check.NotNull(serviceManagement, nameof(serviceManagement));

            _serviceManagement = serviceManagement;
            // Subscribed in the constructor, so Dispose must run to release the backend's
            // reference to this instance.
            _serviceManagement.FeatureChanged += OnFeatureChanged;
        }

        public event EventHandler<FeatureChangedEventArgs> FeatureChanged;
        public void Dispose()
        {
            _serviceManagement.FeatureChanged -= OnFeatureChanged;
        }

        /// <summary>
        /// Determines, whether the product supports the given feature.
        /// </summary>
        /// <param name="featureKey">The feature's key.</param>
        /// <returns>
        /// The feature opportunity.
        /// </returns>
        public bool IsFeatureEnabled(FeatureKey featureKey)
        {
            try
            {
                // Queried live on every call; nothing is cached here.
                return _serviceManagement.IsFeatureEnabled(featureKey);
            }
            catch (ServiceCommunicationException)
            {
                // NOTE: Use UI default value if the backend does not support it.
                return false;
            }
        }

        /// <summary>
        /// Relays backend feature changes with the tuple unpacked into the public event args.
        /// </summary>
        private void OnFeatureChanged(object sender, ValueEventArgs<(FeatureKey feature, bool isEnabled)> e)
        {
            FeatureChanged?.Invoke(this, new FeatureChangedEventArgs(e.Value.feature, e.Value.isEnabled));
        }
    }
}
