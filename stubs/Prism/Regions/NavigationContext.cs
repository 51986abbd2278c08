// Stand-in for Prism's NavigationContext: one navigation request as the views see it. Its
// Parameters are a copy of the caller's, shared by OnNavigatedFrom of the view left and
// OnNavigatedTo of the view entered, so the view left can hand values on.
using System;

namespace Prism.Regions
{
    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters)
        {
            Uri = uri;
            Parameters = new NavigationParameters();

            if (navigationParameters != null)
            {
                foreach (var parameter in navigationParameters)
                {
                    Parameters.Add(parameter.Key, parameter.Value);
                }
            }
        }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }
}
