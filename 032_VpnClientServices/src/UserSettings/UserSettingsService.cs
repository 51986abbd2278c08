/*
 * Opens a "Settings" sub-container of the given data container and exposes each client setting as
 * a persisted Valuable created from a key and a default value. Eight settings are created with
 * CreateSecureValuable; the excluded-domain list is created with CreateDataContractValuable. All
 * are created once in the constructor and held in get-only properties, so every consumer shares
 * the same Valuable instances and subscribes to their ValueChanged events.
 */
namespace Vpn.Client.Services.UserSettings
{
    using Foundation.Annotations;
    using Foundation.Common.Data;
    using Foundation.Common.Data.Persistence;

    internal sealed class UserSettingsService : IUserSettingsService
    {
        /// <summary>
        /// Every key below is scoped to this sub-container, so the same key names can exist
        /// elsewhere in the parent container without clashing.
        /// </summary>
        private const string ContainerName = "Settings";

        /// <summary>
        /// These keys come from nameof, so renaming any of these properties changes its storage
        /// key, and values saved under the old name are no longer read.
        /// </summary>
        private const string KillSwitchKey = nameof(KillSwitch);
        private const string PreventIPLeaksKey = nameof(PreventIPLeaks);
        private const string ReconnectAutomaticallyKey = nameof(ReconnectAutomatically);
        private const string TurnOnForOtherNetworksKey = nameof(TurnOnForOtherNetworks);
        private const string TurnOnForSafeHotspotsKey = nameof(TurnOnForSafeHotspots);
        private const string TurnOnForUnsafeHotspotsKey = nameof(TurnOnForUnsafeHotspots);
        private const string ExcludeDomainsKey = nameof(ExcludeDomains);
        /// <summary>
        /// Unlike the other keys, this one is a literal, so renaming the ExcludedDomainsList
        /// property leaves the storage key unchanged.
        /// </summary>
        private const string ExcludeDomainsListKey = "ExcludedDomainsList";
        private const string ProtocolKey = nameof(Protocol);

        private const bool KillSwitchDefaultValue = false;
        private const bool PreventIPLeaksDefaultValue = true;
        private const bool ReconnectAutomaticallyDefaultValue = true;
        private const bool TurnOnForOtherNetworksDefaultValue = false;
        private const bool TurnOnForSafeHotspotsDefaultValue = false;
        private const bool TurnOnForUnsafeHotspotsDefaultValue = false;
        private const bool ExcludeDomainsDefaultValue = false;
        /// <summary>
        /// An empty array, so with nothing stored the list holds no domains.
        /// </summary>
        private static readonly ExcludedDomain[] ExcludedDomainsListDefaultValue = new ExcludedDomain[] { };
        /// <summary>
        /// Plain protocol string, which the synchronization service forwards unchanged as
        /// VpnProtocol.
        /// </summary>
        private const string ProtocolDefaultValue = "auto";

        public UserSettingsService(IDataContainer dataContainer)
        {
            Check.NotNull(dataContainer, nameof(dataContainer));

            // Every Valuable below is created from this one opened container, so they all share
            // its storage.
            var container = dataContainer.Open(ContainerName);
            KillSwitch = container.CreateSecureValuable(KillSwitchKey, KillSwitchDefaultValue);
            PreventIPLeaks = container.CreateSecureValuable(PreventIPLeaksKey, PreventIPLeaksDefaultValue);
            ReconnectAutomatically = container.CreateSecureValuable(ReconnectAutomaticallyKey,
                ReconnectAutomaticallyDefaultValue);
            TurnOnForOtherNetworks = container.CreateSecureValuable(TurnOnForOtherNetworksKey,
                TurnOnForOtherNetworksDefaultValue);
            TurnOnForSafeHotspots = container.CreateSecureValuable(TurnOnForSafeHotspotsKey,
                TurnOnForSafeHotspotsDefaultValue);
            TurnOnForUnsafeHotspots = container.CreateSecureValuable(TurnOnForUnsafeHotspotsKey,
                TurnOnForUnsafeHotspotsDefaultValue);
            ExcludeDomains = container.CreateSecureValuable(ExcludeDomainsKey, ExcludeDomainsDefaultValue);
            // The list holds ExcludedDomain objects rather than a primitive, and it is created
            // through the data-contract variant instead of CreateSecureValuable.
            ExcludedDomainsList =
                container.CreateDataContractValuable(ExcludeDomainsListKey, ExcludedDomainsListDefaultValue);
            Protocol = container.CreateSecureValuable(ProtocolKey, ProtocolDefaultValue);
        }

        public Valuable<bool> KillSwitch { get; }

        public Valuable<bool> PreventIPLeaks { get; }

        public Valuable<string> Protocol { get; }

        public Valuable<bool> ReconnectAutomatically { get; }

        public Valuable<bool> TurnOnForOtherNetworks { get; }

        public Valuable<bool> TurnOnForSafeHotspots { get; }

        public Valuable<bool> TurnOnForUnsafeHotspots { get; }

        public Valuable<bool> ExcludeDomains { get; }

        public Valuable<ExcludedDomain[]> ExcludedDomainsList { get; }
    }

}
