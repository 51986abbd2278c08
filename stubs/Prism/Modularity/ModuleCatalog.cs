// Stand-in for Prism's IModuleCatalog/ModuleCatalog: the modules the app loads, in order.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        IModuleCatalog AddModule(Type moduleType);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IEnumerable<Type> Modules => _modules;

        public IModuleCatalog AddModule(Type moduleType)
        {
            if (moduleType == null)
            {
                throw new ArgumentNullException(nameof(moduleType));
            }

            if (!typeof(IModule).IsAssignableFrom(moduleType))
            {
                throw new ArgumentException($"{moduleType} does not implement IModule.", nameof(moduleType));
            }

            if (_modules.Contains(moduleType))
            {
                throw new InvalidOperationException($"Module {moduleType} is already in the catalog.");
            }

            _modules.Add(moduleType);
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog)
            where T : IModule
        {
            return catalog.AddModule(typeof(T));
        }
    }
}
