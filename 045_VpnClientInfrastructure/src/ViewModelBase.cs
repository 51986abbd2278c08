using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Unity;

namespace Vpn.Client.Infrastructure
{
    /// <summary>
    /// Base of the client's view models: property change notification, the event aggregator
    /// (injected by the container after construction) and region navigation callbacks.
    /// </summary>
    public abstract class ViewModelBase : BindableBase, INavigationAware
    {
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// An existing view with this view model serves every navigation to its name.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
