// Stand-in for Prism's generic registration helpers, RegisterForNavigation among them.
namespace Prism.Ioc
{
    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry containerRegistry, TInterface instance)
        {
            containerRegistry.RegisterInstance(typeof(TInterface), instance);
            return containerRegistry;
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry)
            where TTo : TFrom
        {
            containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));
            return containerRegistry;
        }

        /// <summary>
        /// Registers a view for region navigation under <paramref name="name"/>, by default its
        /// type's short name; each navigation to a name no view in the region accepts creates a new one.
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
        {
            containerRegistry.Register(typeof(object), typeof(TView), string.IsNullOrEmpty(name) ? typeof(TView).Name : name);
            return containerRegistry;
        }
    }
}
