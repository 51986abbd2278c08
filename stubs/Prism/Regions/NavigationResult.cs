// Stand-in for Prism's NavigationResult: the outcome handed to a navigation callback.
using System;

namespace Prism.Regions
{
    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public bool Result { get; }

        public Exception Error { get; }

        public NavigationContext Context { get; }
    }
}
