using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Xunit;

public class CompositorTests
{
    public sealed class Journal : List<string>
    {
    }

    public interface IStore
    {
    }

    public interface IStoreReader
    {
    }

    public sealed class Store : IStore, IStoreReader, IModuleScopeService, IDisposable
    {
        private readonly Journal _journal;

        public Store(Journal journal) => _journal = journal;

        public void Initialize() => _journal.Add("store initialized");

        public void Dispose() => _journal.Add("store disposed");
    }

    public interface IPlugin
    {
    }

    // Takes the collection it is itself part of: only a lazily resolved collection lets it be built.
    public sealed class Host : IPlugin, IServiceControls, IDisposable
    {
        private readonly Journal _journal;

        public Host(Journal journal, IEnumerable<IPlugin> plugins, IStore store)
        {
            _journal = journal;
            Plugins = plugins;
            Store = store;
        }

        public IEnumerable<IPlugin> Plugins { get; }

        public IStore Store { get; }

        public void Initialize() => _journal.Add("host controls initialized");

        public void Dispose() => _journal.Add("host disposed");
    }

    public sealed class Starter : IModuleScopeService
    {
        private readonly Journal _journal;

        public Starter(Journal journal, Host host) => _journal = journal;

        public void Initialize() => _journal.Add("starter initialized");
    }

    private sealed class Module : ICompositionModule
    {
        private readonly Action<ICompositionRegistrar> _register;

        public Module(Action<ICompositionRegistrar> register) => _register = register;

        public void Register(ICompositionRegistrar registrar) => _register(registrar);
    }

    [Fact]
    public void BuildsRegistryInitializesModuleScopeServicesAndDisposesInReverseOrder()
    {
        var journal = new Journal();
        var registry = Compositor.Create("root")
            .AddModule(new Module(r => r.RegisterInstance(journal)))
            .AddModule(new Module(r =>
            {
                r.RegisterSingleton(new[] { typeof(IStore), typeof(IStoreReader) }, typeof(Store));
                r.AppendToSingletonCollection<IModuleScopeService>(typeof(Store));
                r.RegisterSingleton<Host>();
                r.AppendToSingletonCollection<IPlugin, Host>();
                r.AppendToSingletonCollection<IModuleScopeService, Starter>();
                r.RegisterSingleton(typeof(string), reg => "made by factory from " + reg);
            }))
            .Build();

        Assert.Equal(new[] { "store initialized", "host controls initialized", "starter initialized" }, journal);

        var host = registry.GetInstance<Host>();
        Assert.Same(host, host.Plugins.Single());
        Assert.Same(registry.GetInstance<IStore>(), registry.GetInstance<IStoreReader>());
        Assert.Same(registry.GetInstance<IStore>(), host.Store);
        Assert.Equal("made by factory from root", registry.GetInstance<string>());
        Assert.True(registry.IsRegistered(typeof(IStore)));
        Assert.False(registry.IsRegistered(typeof(IPlugin)));

        registry.Dispose();

        Assert.Equal(new[] { "host disposed", "store disposed" }, journal.Skip(3));
    }
}
