// Stand-in for Prism's region adapter and region registration behaviour: a ContentControl with a
// region name becomes a region showing its active view, registered with the region manager set on
// it or on the nearest element above it.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Prism.Regions
{
    internal static class RegionHost
    {
        public static void UpdateRegionsWhenLoaded(DependencyObject host)
        {
            if (host is FrameworkElement element)
            {
                element.Loaded += (sender, args) => RegionManager.UpdateRegions();
            }
        }

        public static IRegionManager FindRegionManager(DependencyObject host)
        {
            for (var current = host; current != null; current = GetParent(current))
            {
                var regionManager = RegionManager.GetRegionManager(current);
                if (regionManager != null)
                {
                    return regionManager;
                }
            }

            return null;
        }

        public static IRegion CreateRegion(DependencyObject host, string regionName)
        {
            if (!(host is ContentControl contentControl))
            {
                throw new NotSupportedException($"A region can only be hosted by a ContentControl, not by {host.GetType()}.");
            }

            var region = new Region(regionName);
            region.ActiveViewsChanged += (sender, args) => contentControl.Content = region.ActiveViews.FirstOrDefault();
            return region;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            return LogicalTreeHelper.GetParent(element)
                ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
        }
    }
}
