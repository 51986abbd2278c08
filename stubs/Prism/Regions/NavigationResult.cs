// Stand-in for Prism's NavigationResult: the outcome handed to a navigation callback.
using System;

namespace Prism.Regions
{
    public class NavigationResult
    {
        public NavigationResult(bool result)
        {
            Result = result;
        }

        public NavigationResult(Exception error)
        {
            Error = error;
            Result = false;
        }

        public bool Result { get; }

        public Exception Error { get; }
    }
}
