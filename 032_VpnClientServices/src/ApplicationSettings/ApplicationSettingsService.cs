/*
 * Keeps the app's setting flags in an "ApplicationSettings" sub-container of the given root
 * container. Each value is a secure valuable whose key is derived from a fixed name with the same
 * length. All of them are created once in the constructor with their defaults and exposed as the
 * same Valuable objects, so callers read and write storage through them directly. The stored
 * linking status is checked against the enum and reset when it falls outside it.
 */
using System;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Security;
using JetBrains.Annotations;
using Vpn.Client.Services.Linking;

namespace Vpn.Client.Services.ApplicationSettings
{
    [UsedImplicitly]
    internal sealed class ApplicationSettingsService : IApplicationSettingsService
    {
        /// <summary>
        /// Length handed to DeriveSecureString together with every key name below.
        /// </summary>
        private const int SecureKeyLength = 16; 
        private const string ContainerName = "ApplicationSettings";
        private const string FirstTimeConnectionKey = "FirstTimeConnection";
        private const string LinkingStatusKey = "LinkingStatus";
        private const string PurchaseScreenKey = "PurchaseScreen";
        private const string UserEmailAddressKey = "UserEmailAddress";
        private const string OnboardingShownKey = "OnboardingShown";


        private const DeviceLinkingStatus DefaultDeviceLinkingStatus = DeviceLinkingStatus.NotLinked;

        public ApplicationSettingsService([NotNull] IDataContainer rootDataContainer)
        {
            Check.NotNull(rootDataContainer, nameof(rootDataContainer));

            DataContainer = rootDataContainer.Open(ContainerName);

            // Defaults apply when nothing is stored: the first-connection flag is true, the
            // purchase screen and email are empty, and onboarding is not shown.
            FirstTimeConnection = DataContainer.CreateSecureValuable(ObjectProtector.DeriveSecureString(FirstTimeConnectionKey, SecureKeyLength), true);
            PurchaseScreen = DataContainer.CreateSecureValuable(ObjectProtector.DeriveSecureString(PurchaseScreenKey, SecureKeyLength),String.Empty);
            UserEmailAddress = DataContainer.CreateSecureValuable(ObjectProtector.DeriveSecureString(UserEmailAddressKey, SecureKeyLength), String.Empty);
            OnboardingShown = DataContainer.CreateSecureValuable(ObjectProtector.DeriveSecureString(OnboardingShownKey, SecureKeyLength), false);

            LinkingStatus =
                DataContainer.CreateSecureValuable(ObjectProtector.DeriveSecureString(LinkingStatusKey, SecureKeyLength),
                    DefaultDeviceLinkingStatus);
            // The cast makes IsDefined check the numeric value. Example: a stored 7 is none of 0,
            // 1 or 2, so the status is written back as NotLinked.
            if (!Enum.IsDefined(typeof (DeviceLinkingStatus), (int) LinkingStatus.Value))
            {
                LinkingStatus.Value = DeviceLinkingStatus.NotLinked;
            }
        }

        [NotNull]
        private IDataContainer DataContainer { get; }

        /// <inheritdoc />
        public Valuable<bool> FirstTimeConnection { get; }

        /// <inheritdoc />
        public Valuable<DeviceLinkingStatus> LinkingStatus { get; }

        /// <inheritdoc />
        public Valuable<string> PurchaseScreen { get; }

        /// <inheritdoc />
        public Valuable<string> UserEmailAddress { get; }

        public Valuable<bool> OnboardingShown { get; }
    }
}
