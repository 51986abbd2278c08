using System;

namespace Foundation.Composition
{
    /// <summary>
    /// Registrations offered to composition modules. Every registration is a singleton: one
    /// implementation type yields one instance, whichever services and collections it is registered under.
    /// </summary>
    public interface ICompositionRegistrar
    {
        void RegisterSingleton(Type serviceType, Type implementationType);

        void RegisterSingleton(Type[] serviceTypes, Type implementationType);

        void RegisterSingleton(Type serviceType, Func<IServiceRegistry, object> factory);

        void RegisterInstance(Type[] serviceTypes, object instance);

        void RegisterSingletonDecorator(Type serviceType, Type decoratorType);

        void AppendToSingletonCollection(Type serviceType, Type implementationType);
    }
}
