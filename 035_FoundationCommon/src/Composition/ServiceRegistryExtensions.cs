using Foundation.Annotations;

namespace Foundation.Composition
{
    public static class ServiceRegistryExtensions
    {
        public static T GetInstance<T>([NotNull] this IServiceRegistry registry)
            where T : class
        {
            return (T)Check.NotNull(registry, nameof(registry)).GetInstance(typeof(T));
        }
    }
}
