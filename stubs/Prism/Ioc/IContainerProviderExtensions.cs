// Stand-in for Prism's generic Resolve helpers.
namespace Prism.Ioc
{
    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider containerProvider)
        {
            return (T)containerProvider.Resolve(typeof(T));
        }

        public static T Resolve<T>(this IContainerProvider containerProvider, string name)
        {
            return (T)containerProvider.Resolve(typeof(T), name);
        }
    }
}
