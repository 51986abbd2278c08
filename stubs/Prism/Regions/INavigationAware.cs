// Stand-in for Prism's INavigationAware: a view or its view model told of navigation.
namespace Prism.Regions
{
    public interface INavigationAware
    {
        /// <summary>
        /// Whether this existing view instance should serve the navigation instead of a new one.
        /// </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }
}
