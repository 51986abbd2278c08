using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SimpleInjector;

namespace Foundation.Composition.SimpleInjector
{
    internal sealed class ServiceRegistry : IServiceRegistry
    {
        private readonly Container _container;

        public ServiceRegistry(string name, Container container)
        {
            Name = name;
            _container = container;
        }

        public string Name { get; }

        public object GetInstance(Type serviceType) => _container.GetInstance(serviceType);

        public IEnumerable<object> GetAllInstances(Type serviceType) => _container.GetAllInstances(serviceType);

        public bool IsRegistered(Type serviceType) => _container.GetRegistration(serviceType) != null;

        /// <summary>
        /// Disposes the singletons in reverse order of their creation.
        /// </summary>
        public void Dispose() => _container.Dispose();

        public ValueTask DisposeAsync() => new ValueTask(_container.DisposeContainerAsync());

        public override string ToString() => Name;
    }
}
