using Foundation.Annotations;
using Foundation.Common;
using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="RegistryFeatureCondition"/>` determines `<see cref="Feature"/>` state as a registry value.
    /// </summary>
    public sealed class RegistryFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="RegistryFeatureCondition"/>` class.
        /// </summary>
        /// <param name="registryKey">
        /// The name of the registry key where the registry value is stored.
        /// </param>
        /// <param name="name">
        /// The name of the registry value.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="registryKey"/>` or `<paramref name="name"/>` is null reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// `<paramref name="registryKey"/>` or `<paramref name="name"/>` is <see cref="string.Empty"/>.
        /// </exception>
        public RegistryFeatureCondition(string registryKey, string name)
        {
            // Both the key path and the value name must be non-empty.
            Check.NotEmpty(registryKey, nameof(registryKey));
            Check.NotEmpty(name, nameof(name));

            RegistryKey = registryKey;
            Name = name;
        }


        /// <summary>
        /// Gets the name of the registry key where the registry value is stored.
        /// </summary>
        public string RegistryKey { get; }

        /// <summary>
        /// Gets the name of the registry value.
        /// </summary>
        public string Name { get; }
    }
}
