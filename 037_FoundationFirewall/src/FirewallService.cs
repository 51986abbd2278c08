using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;
using NLog;

namespace Foundation.Firewall
{
    /// <summary>
    /// Joins the firewall modules to the rule consumers. Initialize starts every module; each
    /// UpdateRules call of a module then hands the rules of all modules, highest priority first, to
    /// every consumer. Dispose cleans the modules up and clears the consumers.
    /// </summary>
    internal sealed class FirewallService : IModuleScopeService, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IReadOnlyList<IFirewallModule> _modules;
        private readonly IReadOnlyList<IFilteringRuleConsumer> _filteringRuleConsumers;
        private readonly IReadOnlyList<IBindingRuleConsumer> _bindingRuleConsumers;
        private readonly object _locker = new object();
        private bool _isStarted;

        public FirewallService([NotNull] IEnumerable<IFirewallModule> modules,
                               [NotNull] IEnumerable<IFilteringRuleConsumer> filteringRuleConsumers,
                               [NotNull] IEnumerable<IBindingRuleConsumer> bindingRuleConsumers)
        {
            // OrderByDescending is stable: modules of one priority keep their registration order.
            _modules = Check.NotNull(modules, nameof(modules)).OrderByDescending(x => x.Priority).ToArray();
            _filteringRuleConsumers = Check.NotNull(filteringRuleConsumers, nameof(filteringRuleConsumers)).ToArray();
            _bindingRuleConsumers = Check.NotNull(bindingRuleConsumers, nameof(bindingRuleConsumers)).ToArray();
        }

        public void Initialize()
        {
            lock (_locker)
            {
                if (_isStarted)
                {
                    return;
                }

                _isStarted = true;
            }

            var context = new FirewallModuleContext(this);
            foreach (var module in _modules)
            {
                module.Initialize(context);
            }

            UpdateRules();
        }

        public void Dispose()
        {
            lock (_locker)
            {
                if (!_isStarted)
                {
                    return;
                }

                _isStarted = false;
            }

            foreach (var module in _modules)
            {
                module.Cleanup();
            }

            lock (_locker)
            {
                foreach (var consumer in _filteringRuleConsumers)
                {
                    Try(consumer.Clear, nameof(consumer.Clear), consumer);
                }

                foreach (var consumer in _bindingRuleConsumers)
                {
                    Try(consumer.Clear, nameof(consumer.Clear), consumer);
                }
            }
        }

        /// <summary>
        /// Publishes the current rules of all modules. A consumer that fails is logged and the others
        /// still get the rules; nothing is published before Initialize or after Dispose.
        /// </summary>
        private void UpdateRules()
        {
            lock (_locker)
            {
                if (!_isStarted)
                {
                    return;
                }

                var filteringRules = _modules.SelectMany(x => x.FilteringRules).ToArray();
                var bindingRules = _modules.SelectMany(x => x.BindingRules).ToArray();

                foreach (var consumer in _filteringRuleConsumers)
                {
                    Try(() => consumer.Consume(filteringRules), nameof(consumer.Consume), consumer);
                }

                foreach (var consumer in _bindingRuleConsumers)
                {
                    Try(() => consumer.Consume(bindingRules), nameof(consumer.Consume), consumer);
                }
            }
        }

        private static void Try(Action action, string name, object consumer)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, CultureInfo.InvariantCulture, "{0}.{1} failed.", consumer.GetType().Name, name);
            }
        }

        private sealed class FirewallModuleContext : IFirewallModuleContext
        {
            private readonly FirewallService _service;

            public FirewallModuleContext(FirewallService service)
            {
                _service = service;
            }

            public FilteringRuleBuilder CreateFilteringRule(string name) => new FilteringRuleBuilder(name);

            public BindingRuleBuilder CreateBindingRule() => new BindingRuleBuilder();

            public void UpdateRules() => _service.UpdateRules();
        }
    }
}
