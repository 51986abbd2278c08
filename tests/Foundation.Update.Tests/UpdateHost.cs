using System;
using System.Threading.Tasks;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Composition;
using Foundation.Sdk;

namespace Foundation.Update.Tests
{
    public sealed class Containers : IDataContainerCatalog
    {
        public IDataContainer UserDataContainer { get; } = new MemoryContainer();

        public IDataContainer SystemDataContainer { get; } = new MemoryContainer();
    }

    public sealed class Paths : IPathCatalog
    {
        public Paths(string path) => ApplicationCommonDataPath = WriteRootCommonDataPath = path;

        public string ApplicationCommonDataPath { get; }

        public string WriteRootCommonDataPath { get; }
    }

    public sealed class Notificator : IUpdateNotificator
    {
        public Task CloseNotification() => Task.CompletedTask;

        public Task ShowNotification() => Task.CompletedTask;
    }

    /// <summary>
    /// What the update module needs from the program: the value providers, the data containers
    /// (the system one names the update folder), the paths and the notificator.
    /// </summary>
    public sealed class HostModule : ICompositionModule
    {
        private readonly Containers _containers;
        private readonly string _dataPath;

        public HostModule(Containers containers, string dataPath)
        {
            _containers = containers;
            _dataPath = dataPath;
        }

        public void Register(ICompositionRegistrar registrar)
        {
            var catalog = new ValueProviderCatalog();
            catalog.Register(SdkValueProvider.IsTrafficDiverted, Valuable.Create(Bool.False));
            registrar.RegisterInstance<IValueProviderCatalog>(catalog);
            registrar.RegisterInstance<IDataContainerCatalog>(_containers);
            registrar.RegisterInstance<IDataContainer>(_containers.UserDataContainer);
            registrar.RegisterInstance<IPathCatalog>(new Paths(_dataPath));
            registrar.RegisterInstance<IUpdateNotificator>(new Notificator());
        }
    }
}
