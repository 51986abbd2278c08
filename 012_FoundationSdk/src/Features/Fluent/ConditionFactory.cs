using Foundation.Common;
using Foundation.Sdk.Features.Toggling.Conditions;
using System;

namespace Foundation.Sdk.Features.Fluent
{
    /// <summary>
    /// `<see cref="ConditionFactory"/>` provides convenient methods to create instances of `<see cref="FeatureAvailability"/>`.
    /// </summary>
    public static class ConditionFactory
    {
        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents inherited feature state.
        /// </summary>
        /// <param name="featureKey">
        /// Key of feature that is used to inherit its state.
        /// </param>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents inherited feature state.
        /// </returns>
        public static FeatureAvailability FeatureAvailable(FeatureKey featureKey)
        {
            // The referenced feature needs its own toggle for its state to be resolved.
            return new FeatureAvailability(new InheritedFeatureCondition(featureKey));
        }

        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="QuirkFeatureCondition"/>` state value.
        /// </summary>
        /// <param name="sectionName">
        /// Quirk section name.
        /// </param>
        /// <param name="key">
        /// Quirk key.
        /// </param>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="QuirkFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability QuirkIsTrue(string sectionName, string key)
        {
            return new FeatureAvailability(new QuirkFeatureCondition(sectionName, key));
        }

        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="QuirkFeatureCondition"/>` state value.
        /// </summary>
        /// <param name="key">
        /// Quirk key.
        /// </param>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="QuirkFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability QuirkIsTrue(string key)
        {
            // A null section means the key is looked up at the top level of the quirks.
            return new FeatureAvailability(new QuirkFeatureCondition(null, key));
        }

        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="RegistryFeatureCondition"/>` state value.
        /// </summary>
        /// <param name="registryKey">
        /// The name of the registry key where the registry value is stored.
        /// </param>
        /// <param name="name">
        /// The name of the registry value.
        /// </param>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="RegistryFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability RegistryKeyIsTrue(string registryKey, string name)
        {
            // Resolves to false when the value is missing or unreadable as bool.
            return new FeatureAvailability(new RegistryFeatureCondition(registryKey, name));
        }

        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ChannelFeatureCondition"/>` state value.
        /// </summary>
        /// <param name="channel">
        /// Channel name.
        /// </param>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ChannelFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability ChannelIs(string channel)
        {
            // Matched by exact, case-sensitive string equality against the product instance's
            // current channel value.
            return new FeatureAvailability(new ChannelFeatureCondition(channel));
        }

        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="BrandFeatureCondition"/>` state value.
        /// </summary>
        /// <param name="brand">
        /// Brand name.
        /// </param>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="BrandFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability BrandIs(string brand)
        {
            // Matched by exact, case-sensitive string equality against IProductInstance.Brand.
            return new FeatureAvailability(new BrandFeatureCondition(brand));
        }


        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ConstantFeatureCondition"/>` state value.
        /// </summary>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ConstantFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability Never()
        {
            return new FeatureAvailability(new ConstantFeatureCondition(false));
        }

        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ConstantFeatureCondition"/>` state value.
        /// </summary>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ConstantFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability Always()
        {
            return new FeatureAvailability(new ConstantFeatureCondition(true));
        }

        /// <summary>
        /// Creates instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ConstantFeatureCondition"/>` state value.
        /// </summary>
        /// <returns>
        /// Instance of `<see cref="FeatureAvailability"/>` that represents `<see cref="ConstantFeatureCondition"/>` state value.
        /// </returns>
        public static FeatureAvailability Is64BitOperatingSystem()
        {
            // Environment.Is64BitOperatingSystem is read here, when the rule is built, and stored
            // as a constant.
            return new FeatureAvailability(new ConstantFeatureCondition(Environment.Is64BitOperatingSystem));
        }
    }
}
