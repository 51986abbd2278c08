using System.Collections.Generic;

namespace Foundation.Firewall.Rules
{
    /// <summary>
    /// Turns a filtering rule into the records of one firewall backend.
    /// </summary>
    public interface IFilteringRuleConverter<T>
    {
        IEnumerable<T> Convert(FilteringRule rule);
    }

    /// <summary>
    /// Turns a binding rule into the records of one firewall backend.
    /// </summary>
    public interface IBindingRuleConverter<T>
    {
        T[] Convert(BindingRule rule);
    }

    /// <summary>
    /// A firewall backend for filtering rules: Consume replaces the rules it enforces, Clear
    /// removes them.
    /// </summary>
    public interface IFilteringRuleConsumer
    {
        void Consume(IEnumerable<FilteringRule> rules);

        void Clear();
    }

    /// <summary>
    /// A firewall backend for binding rules: Consume replaces the rules it enforces, Clear
    /// removes them.
    /// </summary>
    public interface IBindingRuleConsumer
    {
        void Consume(IEnumerable<BindingRule> rules);

        void Clear();
    }
}
