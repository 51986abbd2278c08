// Stand-in for Prism.Unity's UnityContainerExtension: Prism's registry and provider over the
// served Unity container.
using System;
using System.Linq;
using Prism.Ioc;
using Unity;

namespace Prism.Unity.Ioc
{
    public class UnityContainerExtension : IContainerExtension, IContainerInfo
    {
        public UnityContainerExtension()
        {
            Instance = new UnityContainer();
        }

        public IUnityContainer Instance { get; }

        public void RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
        }

        public void RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterSingleton(from, to);
        }

        public void Register(Type from, Type to, string name)
        {
            Instance.RegisterType(from, to, name);
        }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type);
        }

        public object Resolve(Type type, string name)
        {
            return Instance.Resolve(type, name);
        }

        Type IContainerInfo.GetRegistrationType(string name)
        {
            return Instance.Registrations
                .FirstOrDefault(r => r.RegisteredType == typeof(object) && r.Name == name)
                ?.MappedToType;
        }
    }
}
