// Stand-in for Prism's IModuleManager/ModuleManager: creates each catalogued module through the
// container, in catalog order, and has it register its types, then initialize.
using Prism.Ioc;

namespace Prism.Modularity
{
    public class ModuleManager
    {
        private readonly IModuleCatalog _moduleCatalog;
        private readonly IContainerExtension _containerExtension;

        public ModuleManager(IModuleCatalog moduleCatalog, IContainerExtension containerExtension)
        {
            _moduleCatalog = moduleCatalog;
            _containerExtension = containerExtension;
        }

        public void Run()
        {
            foreach (var moduleType in _moduleCatalog.Modules)
            {
                var module = (IModule)_containerExtension.Resolve(moduleType);
                module.RegisterTypes(_containerExtension);
                module.OnInitialized(_containerExtension);
            }
        }
    }
}
