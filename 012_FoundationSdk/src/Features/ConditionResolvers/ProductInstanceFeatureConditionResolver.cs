/*
 * Resolves channel and brand conditions by comparing the condition's string with the injected
 * product instance. Channel is read from its value provider on each call, so it tracks the
 * provider's current value. Brand is a plain property.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;
using System;

namespace Foundation.Sdk.Features.ConditionResolvers
{
    internal sealed class ProductInstanceFeatureConditionResolver : IFeatureConditionResolver
    {
        private readonly IProductInstance _productInstance;


        public ProductInstanceFeatureConditionResolver([NotNull] IProductInstance productInstance)
        {
            Check.NotNull(productInstance, nameof(productInstance));

            _productInstance = productInstance;
        }


        public bool CanProcess(IFeatureCondition condition)
        {
            // A pattern switch on null matches no case, so null gives false here. Resolve throws
            // on null instead.
            switch (condition)
            {
                case ChannelFeatureCondition _:
                case BrandFeatureCondition _:
                    return true;

                default:
                    return false;
            }
        }

        public bool Resolve(IFeatureCondition condition)
        {
            Check.NotNull(condition, nameof(condition));

            switch (condition)
            {
                case ChannelFeatureCondition channelFeatureCondition:
                    // String == is an ordinal, case-sensitive comparison. "Beta" does not match
                    // "beta", and a null provider value never equals the non-empty channel the
                    // condition holds.
                    return channelFeatureCondition.Channel == _productInstance.Channel.Value;

                case BrandFeatureCondition brandFeatureCondition:
                    return brandFeatureCondition.Brand == _productInstance.Brand;

                default:
                    throw new InvalidOperationException("Can not process condition " + condition.GetType());
            }
        }
    }
}
