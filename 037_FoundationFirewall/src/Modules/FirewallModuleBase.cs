using System.Collections.Generic;
using Foundation.Annotations;
using Foundation.Firewall.Rules;

namespace Foundation.Firewall.Modules
{
    /// <summary>
    /// Base of the firewall modules: a module sets FilteringRules and BindingRules from its state
    /// and then calls Context.UpdateRules to publish them. Both start empty.
    /// </summary>
    public abstract class FirewallModuleBase : IFirewallModule
    {
        private volatile IReadOnlyCollection<FilteringRule> _filteringRules = new FilteringRule[0];
        private volatile IReadOnlyCollection<BindingRule> _bindingRules = new BindingRule[0];

        public abstract FirewallModulePriority Priority { get; }

        public IReadOnlyCollection<FilteringRule> FilteringRules
        {
            get => _filteringRules;
            protected set => _filteringRules = Check.NotNull(value, nameof(value));
        }

        public IReadOnlyCollection<BindingRule> BindingRules
        {
            get => _bindingRules;
            protected set => _bindingRules = Check.NotNull(value, nameof(value));
        }

        /// <summary>
        /// Set by Initialize.
        /// </summary>
        protected IFirewallModuleContext Context { get; private set; }

        public void Initialize([NotNull] IFirewallModuleContext context)
        {
            Context = Check.NotNull(context, nameof(context));
            OnInitialize();
        }

        public void Cleanup()
        {
            OnCleanup();
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnCleanup()
        {
        }
    }
}
