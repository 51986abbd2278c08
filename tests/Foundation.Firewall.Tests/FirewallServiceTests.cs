using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Firewall;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;
using Foundation.Sdk.Composition;
using Xunit;

public class FirewallServiceTests
{
    [Fact]
    public void A_module_update_hands_the_rules_of_all_modules_to_every_consumer_highest_priority_first()
    {
        using (var registry = Compose())
        {
            Module<NormalModule>(registry).Publish("bypass");
            Module<VpnModule>(registry).Publish("tunnel");
            Module<HighModule>(registry).Publish("block");

            // The failing consumer comes first and does not keep the rules from the second.
            var consumer = Consumer(registry);
            Assert.Equal(new[] { "tunnel", "block", "bypass" }, consumer.Rules.Select(x => x.Name));
        }
    }

    [Fact]
    public void Disposing_cleans_the_modules_up_and_clears_the_consumers_and_later_updates_publish_nothing()
    {
        var registry = Compose();
        var module = Module<NormalModule>(registry);
        var consumer = Consumer(registry);
        module.Publish("bypass");

        registry.Dispose();

        Assert.True(module.IsCleanedUp);
        Assert.Empty(consumer.Rules);
        module.Publish("late");
        Assert.Empty(consumer.Rules);
    }

    private static IServiceRegistry Compose()
    {
        return Compositor.Create("service")
            .AddModule(ServiceModule.Create(r =>
            {
                r.AppendToSingletonCollection<IFirewallModule, NormalModule>();
                r.AppendToSingletonCollection<IFirewallModule, VpnModule>();
                r.AppendToSingletonCollection<IFirewallModule, HighModule>();
                r.AppendToSingletonCollection<IFilteringRuleConsumer, FailingConsumer>();
                r.AppendToSingletonCollection<IFilteringRuleConsumer, RecordingConsumer>();
                r.AppendToSingletonCollection<IBindingRuleConsumer, RecordingConsumer>();
            }))
            .AddModule(new FirewallModule())
            .Build();
    }

    private static T Module<T>(IServiceRegistry registry) => registry.GetAllInstances(typeof(IFirewallModule)).OfType<T>().Single();

    private static RecordingConsumer Consumer(IServiceRegistry registry) =>
        registry.GetAllInstances(typeof(IFilteringRuleConsumer)).OfType<RecordingConsumer>().Single();

    public abstract class TestModule : FirewallModuleBase
    {
        public bool IsCleanedUp { get; private set; }

        public void Publish(string name)
        {
            FilteringRules = new[] { Context.CreateFilteringRule(name).Build() };
            Context.UpdateRules();
        }

        protected override void OnCleanup() => IsCleanedUp = true;
    }

    public sealed class NormalModule : TestModule
    {
        public override FirewallModulePriority Priority => FirewallModulePriority.Normal;
    }

    public sealed class VpnModule : TestModule
    {
        public override FirewallModulePriority Priority => FirewallModulePriority.Vpn;
    }

    public sealed class HighModule : TestModule
    {
        public override FirewallModulePriority Priority => FirewallModulePriority.High;
    }

    public sealed class FailingConsumer : IFilteringRuleConsumer
    {
        public void Consume(IEnumerable<FilteringRule> rules) => throw new InvalidOperationException("driver gone");
        public void Clear() => throw new InvalidOperationException("driver gone");
    }

    public sealed class RecordingConsumer : IFilteringRuleConsumer, IBindingRuleConsumer
    {
        public IReadOnlyList<FilteringRule> Rules { get; private set; } = new FilteringRule[0];
        public void Consume(IEnumerable<FilteringRule> rules) => Rules = rules.ToArray();

        public void Consume(IEnumerable<BindingRule> rules)
        {
        }

        void IFilteringRuleConsumer.Clear() => Rules = new FilteringRule[0];
        void IBindingRuleConsumer.Clear()
        {
        }
    }
}
