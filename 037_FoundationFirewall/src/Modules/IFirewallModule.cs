using System.Collections.Generic;
using Foundation.Firewall.Rules;

namespace Foundation.Firewall.Modules
{
    /// <summary>
    /// A source of firewall rules. The firewall initializes it with a context, reads its rules
    /// whenever any module calls Context.UpdateRules, and cleans it up at the end.
    /// </summary>
    public interface IFirewallModule
    {
        FirewallModulePriority Priority { get; }

        IReadOnlyCollection<FilteringRule> FilteringRules { get; }

        IReadOnlyCollection<BindingRule> BindingRules { get; }

        void Initialize(IFirewallModuleContext context);

        void Cleanup();
    }

    /// <summary>
    /// What the firewall offers a module: rule builders and UpdateRules, which publishes the
    /// current rules of every module.
    /// </summary>
    public interface IFirewallModuleContext
    {
        FilteringRuleBuilder CreateFilteringRule(string name);

        BindingRuleBuilder CreateBindingRule();

        void UpdateRules();
    }
}
