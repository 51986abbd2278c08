// Stand-in for Prism's IRegionManager/RegionManager: the app's regions by name, navigation
// requests to them, and the attached properties that make a ContentControl in XAML a region
// (RegionManager.RegionName) and hand the shell its region manager (RegionManager.RegionManager).
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        /// <summary>
        /// Hosts whose region name is set but that have not yet found a region manager above them.
        /// </summary>
        private static readonly List<DependencyObject> PendingHosts = new List<DependencyObject>();

        public RegionManager(IContainerProvider container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            Regions = new RegionCollection(region => new RegionNavigationService(region, container));
        }

        public IRegionCollection Regions { get; }

        /// <summary>
        /// The callback gets a failed result when the region is not there or the view cannot be
        /// loaded; without a callback such a failure goes unseen.
        /// </summary>
        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var target = new Uri(source, UriKind.RelativeOrAbsolute);
            navigationCallback = navigationCallback ?? (_ => { });

            if (!Regions.ContainsRegionWithName(regionName))
            {
                navigationCallback(new NavigationResult(false));
                return;
            }

            Regions[regionName].NavigationService.RequestNavigate(target, navigationCallback, navigationParameters);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        /// <summary>
        /// Registers every pending region host that now has a region manager on itself or an
        /// element above it. Hosts also try again when they are loaded.
        /// </summary>
        public static void UpdateRegions()
        {
            List<DependencyObject> hosts;
            lock (PendingHosts)
            {
                hosts = new List<DependencyObject>(PendingHosts);
            }

            foreach (var host in hosts)
            {
                var regionManager = RegionHost.FindRegionManager(host);
                if (regionManager == null)
                {
                    continue;
                }

                lock (PendingHosts)
                {
                    if (!PendingHosts.Remove(host))
                    {
                        continue;
                    }
                }

                regionManager.Regions.Add(RegionHost.CreateRegion(host, GetRegionName(host)));
            }
        }

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            lock (PendingHosts)
            {
                if (!PendingHosts.Contains(host))
                {
                    PendingHosts.Add(host);
                }
            }

            RegionHost.UpdateRegionsWhenLoaded(host);
        }
    }
}
