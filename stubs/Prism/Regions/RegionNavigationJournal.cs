// Stand-in for Prism's IRegionNavigationJournal: the navigation history of one region, for GoBack.
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    public interface IRegionNavigationJournal
    {
        /// <summary>
        /// Navigates the region back to the previous entry with its parameters.
        /// </summary>
        void GoBack();
    }

    internal sealed class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly IRegionNavigationService _navigationTarget;
        private readonly Stack<Entry> _backStack = new Stack<Entry>();
        private Entry _current;
        private bool _isNavigatingBack;

        public RegionNavigationJournal(IRegionNavigationService navigationTarget)
        {
            _navigationTarget = navigationTarget;
        }

        public bool CanGoBack => _backStack.Count > 0;

        public void GoBack()
        {
            if (!CanGoBack)
            {
                return;
            }

            var previous = _backStack.Peek();
            _isNavigatingBack = true;
            try
            {
                _navigationTarget.RequestNavigate(
                    previous.Uri,
                    result =>
                    {
                        if (result.Result)
                        {
                            _current = _backStack.Pop();
                        }
                    },
                    previous.Parameters);
            }
            finally
            {
                _isNavigatingBack = false;
            }
        }

        internal void RecordNavigation(NavigationContext context)
        {
            if (_isNavigatingBack)
            {
                return;
            }

            if (_current != null)
            {
                _backStack.Push(_current);
            }

            _current = new Entry(context.Uri, context.Parameters);
        }

        private sealed class Entry
        {
            public Entry(Uri uri, NavigationParameters parameters)
            {
                Uri = uri;
                Parameters = parameters;
            }

            public Uri Uri { get; }

            public NavigationParameters Parameters { get; }
        }
    }
}
