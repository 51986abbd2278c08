// Stand-in for Prism's MvvmHelpers: calls an interface on a view and on its view model (DataContext).
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Prism.Regions
{
    internal static class MvvmHelpers
    {
        public static void ViewAndViewModelAction<T>(object view, Action<T> action)
            where T : class
        {
            if (view is T viewAsT)
            {
                action(viewAsT);
            }

            if (GetDataContext(view) is T viewModelAsT && !ReferenceEquals(viewModelAsT, view))
            {
                action(viewModelAsT);
            }
        }

        public static object GetDataContext(object view)
        {
            // Only a DependencyObject can be a FrameworkElement; plain view objects never reach
            // the WPF framework types.
            return view is DependencyObject ? DataContextOf(view) : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object DataContextOf(object view)
        {
            return view is FrameworkElement element ? element.DataContext : null;
        }
    }
}
