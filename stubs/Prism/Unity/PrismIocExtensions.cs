// Stand-in for Prism.Unity's GetContainer: the Unity container behind Prism's registry, for
// registrations Prism's registry does not express (named or injected constructor arguments).
using Prism.Ioc;
using Prism.Unity.Ioc;
using Unity;

namespace Prism.Unity
{
    public static class PrismIocExtensions
    {
        public static IUnityContainer GetContainer(this IContainerRegistry containerRegistry)
        {
            return ((UnityContainerExtension)containerRegistry).Instance;
        }
    }
}
