// Stand-in for Prism's IRegionNavigationService: navigates a region to a view by name. An
// existing view of that name that accepts the request (INavigationAware.IsNavigationTarget on the
// view or its view model) is reused; otherwise the view registered for navigation under that name
// is created through the container and added. The views left get OnNavigatedFrom, the view entered
// OnNavigatedTo, and the step is recorded in the journal.
using System;
using System.Linq;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionNavigationService
    {
        IRegionNavigationJournal Journal { get; }

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IContainerProvider _container;
        private readonly RegionNavigationJournal _journal;

        public RegionNavigationService(IRegion region, IContainerProvider container)
        {
            Region = region ?? throw new ArgumentNullException(nameof(region));
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _journal = new RegionNavigationJournal(this);
        }

        public IRegion Region { get; }

        public IRegionNavigationJournal Journal => _journal;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            navigationCallback = navigationCallback ?? (_ => { });
            var context = new NavigationContext(this, target, navigationParameters);

            try
            {
                foreach (var activeView in Region.ActiveViews.ToList())
                {
                    MvvmHelpers.ViewAndViewModelAction<INavigationAware>(activeView, aware => aware.OnNavigatedFrom(context));
                }

                var view = LoadContent(context);
                Region.Activate(view);
                _journal.RecordNavigation(context);

                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, aware => aware.OnNavigatedTo(context));
            }
            catch (Exception e)
            {
                navigationCallback(new NavigationResult(e));
                return;
            }

            navigationCallback(new NavigationResult(true));
        }

        private object LoadContent(NavigationContext context)
        {
            var name = context.Uri.OriginalString;
            var registeredType = (_container as IContainerInfo)?.GetRegistrationType(name);

            var candidate = Region.Views.FirstOrDefault(view =>
                (view.GetType().Name == name || view.GetType().FullName == name || view.GetType() == registeredType)
                && IsNavigationTarget(view, context));
            if (candidate != null)
            {
                return candidate;
            }

            if (registeredType == null)
            {
                throw new InvalidOperationException($"No view is registered for navigation under the name {name}.");
            }

            var newView = _container.Resolve(typeof(object), name);
            Region.Add(newView);
            return newView;
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            if (view is INavigationAware viewAware)
            {
                return viewAware.IsNavigationTarget(context);
            }

            if (MvvmHelpers.GetDataContext(view) is INavigationAware viewModelAware)
            {
                return viewModelAware.IsNavigationTarget(context);
            }

            return true;
        }
    }
}
