// Stand-in for Prism's IContainerRegistry: what modules register into the app's container.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterInstance(Type type, object instance);

        void RegisterSingleton(Type from, Type to);

        void Register(Type from, Type to, string name);
    }
}
