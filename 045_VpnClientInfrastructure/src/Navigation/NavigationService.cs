using System;
using Prism.Regions;

namespace Vpn.Client.Infrastructure.Navigation
{
    /// <summary>
    /// Region navigation through the region manager. A failed navigation throws, so a view that
    /// cannot be found or created is not silently skipped.
    /// </summary>
    public sealed class NavigationService : INavigationService
    {
        private readonly IRegionManager _regionManager;

        public NavigationService(IRegionManager regionManager)
        {
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
        }

        public void Navigate(string regionName, string viewName)
        {
            Navigate(regionName, viewName, null);
        }

        public void Navigate(string regionName, string viewName, NavigationParameters parameters)
        {
            _regionManager.RequestNavigate(
                regionName,
                viewName,
                result =>
                {
                    if (!result.Result)
                    {
                        throw new InvalidOperationException(
                            $"Navigation to {viewName} in region {regionName} failed.", result.Error);
                    }
                },
                parameters);
        }

        public bool CanNavigateTo(string regionName)
        {
            return _regionManager.Regions.ContainsRegionWithName(regionName);
        }

        public void GoBack(string regionName)
        {
            _regionManager.Regions[regionName].NavigationService.Journal.GoBack();
        }
    }
}
