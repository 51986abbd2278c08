/*
 * Sends the user settings to the service over RPC as one complete snapshot. After Initialize, a
 * change to any of eight settings, or each Establish event, rebuilds UserSettingsData from the
 * current values of all those settings and passes it to UpdateUserSettings; nothing is sent
 * incrementally. Initialize also sends once immediately when communication is already established,
 * because an Establish that fired before subscription is never seen. Communication failures during
 * a send are swallowed; the next Establish resends the full state. Dispose removes exactly the
 * handlers Initialize adds.
 */
namespace Vpn.Client.Services.UserSettings
{
    using System;
    using System.Linq;
    using Foundation.Annotations;
    using Foundation.Common;
    using Foundation.Rpc.Client;
    using Infrastructure.Initialization;
    using Rpc;
    using Vpn.Common.Rpc;

    internal sealed class UserSettingsSynchronizationService : IInitializable, IDisposable
    {
        private readonly IUserSettingsService _userSettingsService;
        private readonly IServiceCommunication _serviceCommunication;
        private readonly IServiceManagement _serviceManagement;

        public UserSettingsSynchronizationService(IUserSettingsService userSettingsService, IServiceCommunication serviceCommunication, IServiceManagement serviceManagement)
        {
            Check.NotNull(userSettingsService, nameof(userSettingsService));
            Check.NotNull(serviceCommunication, nameof(serviceCommunication));
            Check.NotNull(serviceManagement, nameof(serviceManagement));

            _userSettingsService = userSettingsService;
            _serviceCommunication = serviceCommunication;
            _serviceManagement = serviceManagement;
        }

        public void Initialize()
        {
            // Handlers are attached here, not in the constructor, so no send can happen before
            // Initialize is called.
            _serviceCommunication.Establish += HandleCommunicationEstablish;
            _userSettingsService.TurnOnForSafeHotspots.ValueChanged += HandleSettingChanged;
            _userSettingsService.TurnOnForUnsafeHotspots.ValueChanged += HandleSettingChanged;
            _userSettingsService.TurnOnForOtherNetworks.ValueChanged += HandleSettingChanged;
            _userSettingsService.ReconnectAutomatically.ValueChanged += HandleSettingChanged;
            _userSettingsService.PreventIPLeaks.ValueChanged += HandleSettingChanged;
            _userSettingsService.ExcludeDomains.ValueChanged += HandleSettingChanged;
            _userSettingsService.ExcludedDomainsList.ValueChanged += HandleSettingChanged;
            _userSettingsService.Protocol.ValueChanged += HandleSettingChanged;
            // Runs after every subscription is in place, so a change that arrives during this send
            // still triggers another full send.
            if (_serviceCommunication.IsEstablished)
            {
                UpdateSettings();
            }
        }

        /// <summary>
        /// Each line mirrors one in Initialize; removing handlers that were never added is
        /// harmless, so Dispose without Initialize does nothing.
        /// </summary>
        public void Dispose()
        {
            _serviceCommunication.Establish -= HandleCommunicationEstablish;
            _userSettingsService.TurnOnForSafeHotspots.ValueChanged -= HandleSettingChanged;
            _userSettingsService.TurnOnForUnsafeHotspots.ValueChanged -= HandleSettingChanged;
            _userSettingsService.TurnOnForOtherNetworks.ValueChanged -= HandleSettingChanged;
            _userSettingsService.ReconnectAutomatically.ValueChanged -= HandleSettingChanged;
            _userSettingsService.PreventIPLeaks.ValueChanged -= HandleSettingChanged;
            _userSettingsService.ExcludeDomains.ValueChanged -= HandleSettingChanged;
            _userSettingsService.ExcludedDomainsList.ValueChanged -= HandleSettingChanged;
            _userSettingsService.Protocol.ValueChanged -= HandleSettingChanged;
        }

        /// <summary>
        /// Reads every value at call time, so even a change to a single setting resends all eight.
        /// The domain list is filtered to entries with Excluded set and reduced to their names:
        /// [{a.com, true}, {b.com, false}] becomes ["a.com"]. The ExcludeDomains flag travels
        /// separately from that list.
        /// </summary>
        private void UpdateSettings()
        {
            var data = new UserSettingsData()
            {
                VpnProtocol = _userSettingsService.Protocol.Value,
                PreventIPLeaks = _userSettingsService.PreventIPLeaks.Value,
                ReconnectAutomatically = _userSettingsService.ReconnectAutomatically.Value,
                TurnOnForOtherNetworks = _userSettingsService.TurnOnForOtherNetworks.Value,
                TurnOnForSafeHotspots = _userSettingsService.TurnOnForSafeHotspots.Value,
                TurnOnForUnsafeHotspots = _userSettingsService.TurnOnForUnsafeHotspots.Value,
                ExcludeDomains = _userSettingsService.ExcludeDomains.Value,
                ExcludeDomainsList = _userSettingsService.ExcludedDomainsList.Value
                    .Where(domain => domain.Excluded).Select(domain => domain.Domain).ToArray(),
            };
            try
            {
                // A ServiceCommunicationException is swallowed so that a setting change made while
                // the service is unreachable does not throw into the code raising ValueChanged.
                // The state catches up when Establish fires again. Other exception types still
                // propagate.
                _serviceManagement.UpdateUserSettings(data);
            }
            catch (ServiceCommunicationException)
            { }
        }

        private void HandleCommunicationEstablish(object sender, EventArgs e)
        {
            UpdateSettings();
        }

        /// <summary>
        /// Three overloads are needed because the settings raise ValueEventArgs with different type
        /// arguments (bool, ExcludedDomain[], string). Each subscription binds to the matching
        /// overload, and all three do the same full update.
        /// </summary>
        private void HandleSettingChanged(object sender, ValueEventArgs<bool> e)
        {
            UpdateSettings();
        }

        private void HandleSettingChanged(object sender, ValueEventArgs<ExcludedDomain[]> e)
        {
            UpdateSettings();
        }

        private void HandleSettingChanged(object sender, ValueEventArgs<string> e)
        {
            UpdateSettings();
        }
    }
}
