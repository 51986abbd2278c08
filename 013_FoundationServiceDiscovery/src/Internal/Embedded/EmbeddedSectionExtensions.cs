using System.Collections.Generic;
using Foundation.Annotations;
using Foundation.Common.Vpn;

namespace Foundation.ServiceDiscovery.Internal.Embedded
{
    internal static class EmbeddedSectionExtensions
    {
        /// <summary>
        /// The section embedded for the location under the key, else the one embedded for every
        /// location; null when neither exists.
        /// </summary>
        public static Section GetEmbeddedSection([NotNull] this VpnLocation location, [NotNull] string key)
        {
            Check.NotNull(location, nameof(location));
            Check.NotEmpty(key, nameof(key));

            if (location.IsDefined &&
                ServiceDiscoveryResource.SectionsByVirtualLocation.TryGetValue(location.Code, out IDictionary<string, RawSection> sections) &&
                sections.TryGetValue(key, out var section))
            {
                return section.ToSection();
            }

            return ServiceDiscoveryResource.Sections.TryGetValue(key, out var common) ? common.ToSection() : null;
        }
    }
}
