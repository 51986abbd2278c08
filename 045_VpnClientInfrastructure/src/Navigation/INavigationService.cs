using Prism.Regions;

namespace Vpn.Client.Infrastructure.Navigation
{
    /// <summary>
    /// Navigates the shell's regions by region name and view name.
    /// </summary>
    public interface INavigationService
    {
        void Navigate(string regionName, string viewName);

        void Navigate(string regionName, string viewName, NavigationParameters parameters);

        /// <summary>
        /// Whether the region exists, so that navigation to it can succeed.
        /// </summary>
        bool CanNavigateTo(string regionName);

        /// <summary>
        /// Returns the region to the view shown before the current one.
        /// </summary>
        void GoBack(string regionName);
    }
}
