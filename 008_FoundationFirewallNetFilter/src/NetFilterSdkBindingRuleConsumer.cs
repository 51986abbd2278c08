/*
 * Converts firewall binding rules into NetFilter SDK binding rules and hands them to the SDK
 * service, or deletes the SDK's binding rules on Clear. Both actions happen only while the
 * NetFilterFirewall feature is enabled; otherwise Consume and Clear do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Foundation.Annotations;
using Foundation.Firewall.NetFilter.Features;
using Foundation.Firewall.Rules;
using Foundation.NetFilterSdk.Interop;
using Foundation.Sdk.Features;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkBindingRuleConsumer : IBindingRuleConsumer
    {      
        private readonly INetFilterSdkService _netFilterSdkService;
      
        private readonly IBindingRuleConverter<NF_BINDING_RULE> _ruleConverter;
        private readonly IFeatureManager _featureManager;

        public NetFilterSdkBindingRuleConsumer(
            INetFilterSdkService netFilterSdkService, 
            IBindingRuleConverter<NF_BINDING_RULE> ruleConverter,
            IFeatureManager featureManager)
        {
            Check.NotNull(netFilterSdkService, nameof(netFilterSdkService));
            Check.NotNull(ruleConverter, nameof(ruleConverter));
            Check.NotNull(featureManager, nameof(featureManager));


            _netFilterSdkService = netFilterSdkService;
            _ruleConverter = ruleConverter;
            _featureManager = featureManager;
        }

        public void Consume(IEnumerable<BindingRule> rules)
        {
            Check.NotNull(rules, nameof(rules));

            // The feature flag is read on each call, so a change to it takes effect at the next
            // Consume or Clear.
            if (_featureManager.IsFeatureEnabled(NetFilterFeature.NetFilterFirewall))
            {
                // Each source rule may yield zero or more SDK rules, and SelectMany flattens them;
                // for example, two rules converting to 1 and 3 entries give an array of 4, sent in
                // a single SetBindingRules call.
                var netFilterSdkbindingRules = rules
                    .SelectMany(x => _ruleConverter.Convert(x))
                    .ToArray();
                
                _netFilterSdkService.SetBindingRules(netFilterSdkbindingRules);
            }                        
        }

        public void Clear()
        {
          if (_featureManager.IsFeatureEnabled(NetFilterFeature.NetFilterFirewall))
            {
                _netFilterSdkService.DeleteBindingRules();
            }
        }        
    }
}
