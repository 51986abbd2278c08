/*
 * Pushes firewall filtering rules to the NetFilter SDK, but only while the NetFilterFirewall
 * feature is enabled. Consume converts every rule into native NF_RULE_EX structures and hands the
 * whole set to the SDK service in one call. Clear asks the service to delete its filtering rules.
 * With the feature disabled, both methods return without touching the SDK.
 */
using System.Collections.Generic;
using System.Linq;
using Foundation.Annotations;
using Foundation.Firewall.NetFilter.Features;
using Foundation.Firewall.Rules;
using Foundation.NetFilterSdk.Interop;
using Foundation.Sdk.Features;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkFilteringRuleConsumer : IFilteringRuleConsumer
    {
        private readonly INetFilterSdkService _netFilterSdkService;
        private readonly IFilteringRuleConverter<NF_RULE_EX> _ruleConverter;
        private readonly IFeatureManager _featureManager;

        public NetFilterSdkFilteringRuleConsumer([NotNull]INetFilterSdkService netFilterSdkService, [NotNull]IFilteringRuleConverter<NF_RULE_EX> ruleConverter, [NotNull]IFeatureManager featureManager)
        {
            Check.NotNull(netFilterSdkService, nameof(netFilterSdkService));
            Check.NotNull(ruleConverter, nameof(ruleConverter));
            Check.NotNull(featureManager, nameof(featureManager));

            _netFilterSdkService = netFilterSdkService;
            _ruleConverter = ruleConverter;
            _featureManager = featureManager;
        }

        /// <summary>
        /// The null check runs before the feature check, so a null argument throws even when the
        /// feature is off.
        /// </summary>
        public void Consume(IEnumerable<FilteringRule> rules)
        {
            Check.NotNull(rules, nameof(rules));

            if (_featureManager.IsFeatureEnabled(NetFilterFeature.NetFilterFirewall))
            {
                // One FilteringRule can expand into several native rules, one per port
                // combination. ToArray forces the converter's lazy sequences before the single
                // SetFilteringRules call. An empty input produces an empty array, which is still
                // passed on.
                var ruleStructures = rules.SelectMany(x => _ruleConverter.Convert(x)).ToArray();
                _netFilterSdkService.SetFilteringRules(ruleStructures);
            }
        }

        /// <summary>
        /// Performs no null or state checks of its own. It depends only on the feature flag.
        /// </summary>
        public void Clear()
        {
            if (_featureManager.IsFeatureEnabled(NetFilterFeature.NetFilterFirewall))
                _netFilterSdkService.DeleteFilteringRules();
        }
    }
}
