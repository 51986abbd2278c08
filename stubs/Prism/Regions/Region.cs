// Stand-in for Prism's IRegion/Region: a named place in the shell holding views, one of them
// active at a time (as in a ContentControl host).
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }

        IEnumerable<object> Views { get; }

        IEnumerable<object> ActiveViews { get; }

        IRegionNavigationService NavigationService { get; set; }

        void Add(object view);

        void Activate(object view);

        /// <summary>
        /// Raised when the active view changes, so the host control can show it.
        /// </summary>
        event EventHandler ActiveViewsChanged;
    }

    public class Region : IRegion
    {
        private readonly List<object> _views = new List<object>();
        private readonly List<object> _activeViews = new List<object>();

        public Region(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public event EventHandler ActiveViewsChanged;

        public string Name { get; }

        public IEnumerable<object> Views => _views.AsReadOnly();

        public IEnumerable<object> ActiveViews => _activeViews.AsReadOnly();

        public IRegionNavigationService NavigationService { get; set; }

        public void Add(object view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (_views.Contains(view))
            {
                throw new InvalidOperationException($"The view is already in region {Name}.");
            }

            _views.Add(view);
        }

        /// <summary>
        /// Makes <paramref name="view"/> the one active view; the one before it is deactivated.
        /// </summary>
        public void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException($"The view is not in region {Name}.", nameof(view));
            }

            if (_activeViews.Count == 1 && ReferenceEquals(_activeViews[0], view))
            {
                return;
            }

            _activeViews.Clear();
            _activeViews.Add(view);
            ActiveViewsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
