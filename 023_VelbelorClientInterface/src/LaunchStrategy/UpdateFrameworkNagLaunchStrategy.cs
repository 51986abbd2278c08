/*
 * Launch step that reads the installed .NET Framework release number from the registry. When that
 * number is below the required value, it navigates to a view urging an update instead of
 * continuing. The next step runs at once when the version is high enough, or later through a
 * continuation callback handed to the nag view. A registry failure counts as version 0 and so
 * leads to the nag. An exception during navigation is logged and reported, and the chain then
 * stops.
 */
using System;
using System.Globalization;
using Velbelor.Client.Interface.Extensions;
using Velbelor.Client.Interface.Windows;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Diagnostics;
using NLog;
using Prism.Regions;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Extensions;

namespace Velbelor.Client.Interface.LaunchStrategy
{
    public sealed class UpdateFrameworkNagLaunchStrategy : IApplicationLaunchStrategy
    {
        #region Constants and Fields

        /// <summary>
        /// Compared against the Release value read from the v4\Full setup key; a lower value, or a
        /// missing one, triggers the nag.
        /// </summary>
        private const int RequiredFrameworkRelease = 528040;

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly IApplicationLaunchStrategy _nextStrategy;
        private readonly INavigationService _navigationService;
        private readonly IRegistryDataContainerFactory _registryDataContainerFactory;

        #endregion

        #region Constructors

        public UpdateFrameworkNagLaunchStrategy(
            IApplicationLaunchStrategy nextStrategy,
            INavigationService navigationService,
            IRegistryDataContainerFactory registryDataContainerFactory)
        {
            _nextStrategy = Requires.NotNull(nextStrategy, "nextStrategy");
            _navigationService = Requires.NotNull(navigationService, "navigationService");
            _registryDataContainerFactory = Requires.NotNull(registryDataContainerFactory, "registryDataContainerFactory");
        }

        #endregion

        #region Private properties

        private IApplicationLaunchStrategy NextStrategy
        {
            get { return _nextStrategy; }
        }

        private INavigationService NavigationService
        {
            get { return _navigationService; }
        }

        private IRegistryDataContainerFactory RegistryDataContainerFactory
        {
            get { return _registryDataContainerFactory; }
        }

        #endregion

        #region Public methods

        public void Execute()
        {
            Log.Trace("Execute");

            try
            {
                bool needsUpgrade = NeedsFrameworkUpdate();
                if (needsUpgrade)
                {
                    // The chain pauses here; NextStrategy runs only if the view invokes the
                    // continuation.
                    NagForUpdate();
                }
                else
                {
                    NextStrategy.Execute();
                }
            }
            catch (Exception ex)
            {
                // Unlike ShowMainWindowLaunchStrategy, nothing calls NextStrategy after an error,
                // so an exception here ends the launch sequence.
                Log.Error(ex, CultureInfo.InvariantCulture, Resources.ErrorInRoutine, "Execute");
                ExceptionPolicy.ReportException(ex);
            }
        }

        #endregion

        #region Private methods

        private bool NeedsFrameworkUpdate()
        {
            // A missing key, a missing value or a read error all yield 0, which is always below
            // the threshold, so an unreadable registry shows the nag.
            return GetVersion() < RequiredFrameworkRelease;
        }

        private int GetVersion()
        {
            try
            {
                IRegistryDataContainer dataContainer;
                if (RegistryDataContainerFactory.TryOpen(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", true, out dataContainer))
                {
                    // Disposes the opened container whether or not the Release value could be
                    // read.
                    using (dataContainer)
                    {
                        int releaseValue;
                        if (dataContainer.TryRead("Release", out releaseValue))
                            return releaseValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed so that GetVersion falls back to 0 instead
                // of failing Execute.
                Log.Error(ex, CultureInfo.InvariantCulture, "Failed to check framework version");
            }

            return 0;
        }

        private void NagForUpdate()
        {
            // Packs ContinueNavigation into the navigation parameters passed to
            // UpdateFrameworkNagView, giving the view a way to resume the chain.
            NavigationParameters parameters = NavigationParametersExtensions.Continuing(ContinueNavigation);
            NavigationService.NavigateTo<UpdateFrameworkNagView>(parameters);
        }

        private void ContinueNavigation()
        {
            // Resumes the launch chain after the nag; the remaining steps do not run until this is
            // called.
            NextStrategy.Execute();
        }

        #endregion
    }
}
