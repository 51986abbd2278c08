using System;
using System.Collections.Generic;
using Foundation.Annotations;
using SimpleInjector;

namespace Foundation.Composition.SimpleInjector
{
    internal sealed class CompositionRegistrar : ICompositionRegistrar
    {
        private readonly Container _container;
        private readonly IServiceRegistry _registry;
        // One singleton registration per implementation type, shared by all services and collections it serves.
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly HashSet<Type> _collections = new HashSet<Type>();

        public CompositionRegistrar(Container container, IServiceRegistry registry)
        {
            _container = container;
            _registry = registry;
        }

        public bool HasCollection(Type serviceType) => _collections.Contains(serviceType);

        public void RegisterSingleton(Type serviceType, Type implementationType)
        {
            Check.NotNull(serviceType, nameof(serviceType));

            _container.AddRegistration(serviceType, GetRegistration(implementationType));
        }

        public void RegisterSingleton(Type[] serviceTypes, Type implementationType)
        {
            Check.NotNull(serviceTypes, nameof(serviceTypes));

            foreach (var serviceType in serviceTypes)
            {
                RegisterSingleton(serviceType, implementationType);
            }
        }

        public void RegisterSingleton(Type serviceType, Func<IServiceRegistry, object> factory)
        {
            Check.NotNull(serviceType, nameof(serviceType));
            Check.NotNull(factory, nameof(factory));

            _container.AddRegistration(serviceType, Lifestyle.Singleton.CreateRegistration(serviceType, () => factory(_registry), _container));
        }

        public void RegisterInstance(Type[] serviceTypes, object instance)
        {
            Check.NotNull(serviceTypes, nameof(serviceTypes));
            Check.NotNull(instance, nameof(instance));

            foreach (var serviceType in serviceTypes)
            {
                _container.RegisterInstance(serviceType, instance);
            }
        }

        public void RegisterSingletonDecorator(Type serviceType, Type decoratorType)
        {
            Check.NotNull(serviceType, nameof(serviceType));
            Check.NotNull(decoratorType, nameof(decoratorType));

            _container.RegisterDecorator(serviceType, decoratorType, Lifestyle.Singleton);
        }

        public void AppendToSingletonCollection(Type serviceType, Type implementationType)
        {
            Check.NotNull(serviceType, nameof(serviceType));

            // Collections are injected as streams that create their items on enumeration, so an
            // item may depend on a service that itself takes the collection.
            _container.Collection.Append(serviceType, GetRegistration(implementationType));
            _collections.Add(serviceType);
        }

        private Registration GetRegistration(Type implementationType)
        {
            Check.NotNull(implementationType, nameof(implementationType));

            if (!_registrations.TryGetValue(implementationType, out var registration))
            {
                registration = Lifestyle.Singleton.CreateRegistration(implementationType, _container);
                _registrations.Add(implementationType, registration);
            }

            return registration;
        }
    }
}
