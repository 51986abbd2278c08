// Stand-in for Prism's IRegionCollection: the regions a RegionManager knows, by name.
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }

        bool ContainsRegionWithName(string regionName);

        /// <summary>
        /// Adds a region and gives it a navigation service over the manager's container.
        /// </summary>
        void Add(IRegion region);
    }

    internal sealed class RegionCollection : IRegionCollection
    {
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>(StringComparer.Ordinal);
        private readonly Func<IRegion, IRegionNavigationService> _navigationServiceFactory;

        public RegionCollection(Func<IRegion, IRegionNavigationService> navigationServiceFactory)
        {
            _navigationServiceFactory = navigationServiceFactory;
        }

        public IRegion this[string regionName]
        {
            get
            {
                if (!_regions.TryGetValue(regionName, out var region))
                {
                    throw new KeyNotFoundException($"The region manager does not contain the {regionName} region.");
                }

                return region;
            }
        }

        public bool ContainsRegionWithName(string regionName)
        {
            return _regions.ContainsKey(regionName);
        }

        public void Add(IRegion region)
        {
            if (region == null)
            {
                throw new ArgumentNullException(nameof(region));
            }

            if (_regions.ContainsKey(region.Name))
            {
                throw new ArgumentException($"Region with the name {region.Name} is already registered.", nameof(region));
            }

            if (region.NavigationService == null)
            {
                region.NavigationService = _navigationServiceFactory(region);
            }

            _regions.Add(region.Name, region);
        }
    }
}
