// Stand-in for Prism.Unity's PrismApplication: the WPF application that builds the Unity-backed
// container, registers Prism's own services and the app's types, creates the shell with its
// regions, and loads the catalogued modules.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity.Ioc;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var containerExtension = new UnityContainerExtension();
            Container = containerExtension;

            var moduleCatalog = new ModuleCatalog();
            containerExtension.RegisterInstance<IContainerExtension>(containerExtension);
            containerExtension.RegisterInstance<IContainerProvider>(containerExtension);
            containerExtension.RegisterInstance<IContainerRegistry>(containerExtension);
            containerExtension.RegisterInstance<IModuleCatalog>(moduleCatalog);
            containerExtension.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerExtension.RegisterSingleton<IRegionManager, RegionManager>();

            RegisterTypes(containerExtension);
            ConfigureModuleCatalog(moduleCatalog);

            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, containerExtension.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                MainWindow = shell;
            }

            new ModuleManager(moduleCatalog, containerExtension).Run();

            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        /// <summary>
        /// Runs after the modules are loaded; shows the shell unless overridden.
        /// </summary>
        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
