using Foundation.Annotations;

namespace Foundation.Composition
{
    public static class CompositionRegistrarExtensions
    {
        public static void RegisterSingleton<TService, TImplementation>([NotNull] this ICompositionRegistrar registrar)
            where TService : class
            where TImplementation : class, TService
        {
            Check.NotNull(registrar, nameof(registrar)).RegisterSingleton(typeof(TService), typeof(TImplementation));
        }

        public static void RegisterSingleton<TConcrete>([NotNull] this ICompositionRegistrar registrar)
            where TConcrete : class
        {
            Check.NotNull(registrar, nameof(registrar)).RegisterSingleton(typeof(TConcrete), typeof(TConcrete));
        }

        public static void RegisterInstance<TService>([NotNull] this ICompositionRegistrar registrar, [NotNull] TService instance)
            where TService : class
        {
            Check.NotNull(registrar, nameof(registrar)).RegisterInstance(new[] { typeof(TService) }, Check.NotNull(instance, nameof(instance)));
        }

        public static void RegisterSingletonDecorator<TService, TDecorator>([NotNull] this ICompositionRegistrar registrar)
            where TService : class
            where TDecorator : class, TService
        {
            Check.NotNull(registrar, nameof(registrar)).RegisterSingletonDecorator(typeof(TService), typeof(TDecorator));
        }

        public static void AppendToSingletonCollection<TService, TImplementation>([NotNull] this ICompositionRegistrar registrar)
            where TService : class
            where TImplementation : class, TService
        {
            Check.NotNull(registrar, nameof(registrar)).AppendToSingletonCollection(typeof(TService), typeof(TImplementation));
        }

        public static void AppendToSingletonCollection<TService>([NotNull] this ICompositionRegistrar registrar, [NotNull] System.Type implementationType)
            where TService : class
        {
            Check.NotNull(registrar, nameof(registrar)).AppendToSingletonCollection(typeof(TService), implementationType);
        }
    }
}
