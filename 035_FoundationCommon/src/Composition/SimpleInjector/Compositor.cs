using System.Collections.Generic;
using Foundation.Annotations;
using SimpleInjector;

namespace Foundation.Composition.SimpleInjector
{
    /// <summary>
    /// Builds a service registry from composition modules on a SimpleInjector container.
    /// </summary>
    public sealed class Compositor
    {
        private readonly List<ICompositionModule> _modules = new List<ICompositionModule>();
        private readonly string _name;

        private Compositor(string name)
        {
            _name = name;
        }

        [NotNull]
        public static Compositor Create([NotNull] string name)
        {
            return new Compositor(Check.NotEmpty(name, nameof(name)));
        }

        [NotNull]
        public Compositor AddModule([NotNull] ICompositionModule module)
        {
            _modules.Add(Check.NotNull(module, nameof(module)));

            return this;
        }

        /// <summary>
        /// Registers the modules in the order they were added, then creates every
        /// IModuleScopeService in registration order and initializes it.
        /// </summary>
        [NotNull]
        public IServiceRegistry Build()
        {
            var container = new Container();
            // Instances are created on first use; verifying would create every singleton up front.
            container.Options.EnableAutoVerification = false;
            container.RegisterInitializer<IServiceControls>(service => service.Initialize());

            var registry = new ServiceRegistry(_name, container);
            container.RegisterInstance<IServiceRegistry>(registry);

            var registrar = new CompositionRegistrar(container, registry);
            foreach (var module in _modules)
            {
                module.Register(registrar);
            }

            try
            {
                if (registrar.HasCollection(typeof(IModuleScopeService)))
                {
                    foreach (var service in container.GetAllInstances<IModuleScopeService>())
                    {
                        service.Initialize();
                    }
                }
            }
            catch
            {
                registry.Dispose();
                throw;
            }

            return registry;
        }
    }
}
