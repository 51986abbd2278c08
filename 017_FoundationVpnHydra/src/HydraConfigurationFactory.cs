using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Vpn;
using Foundation.Sdk;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Experiments;
using Newtonsoft.Json.Linq;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// Builds the engine's configuration for a location from service discovery: the "template"
    /// section, the sections it references, the product's values and the RPC timeout of the
    /// hydra-rpc experiment.
    /// </summary>
    internal sealed class HydraConfigurationFactory : IHydraConfigurationFactory
    {
        private const string TemplateSectionKey = "template";

        private readonly IServiceDiscoverySource _serviceDiscoverySource;
        private readonly IHydraConfigurationValidator _validator;
        private readonly IServiceConfigurationDiscoverer<ExperimentsData> _experimentsDiscoverer;
        private readonly IProductInstance _productInstance;

        public HydraConfigurationFactory(
            [NotNull] IServiceDiscoverySource serviceDiscoverySource,
            [NotNull] IHydraConfigurationValidator validator,
            [NotNull] IServiceConfigurationDiscoverer<ExperimentsData> experimentsDiscoverer,
            [NotNull] IProductInstance productInstance)
        {
            _serviceDiscoverySource = Check.NotNull(serviceDiscoverySource, nameof(serviceDiscoverySource));
            _validator = Check.NotNull(validator, nameof(validator));
            _experimentsDiscoverer = Check.NotNull(experimentsDiscoverer, nameof(experimentsDiscoverer));
            _productInstance = Check.NotNull(productInstance, nameof(productInstance));
        }

        public async Task<HydraConfiguration> Create(VpnLocation location, CancellationToken cancellationToken)
        {
            Check.NotNull(location, nameof(location));

            var template = (await QuerySections(location, new[] { TemplateSectionKey }, cancellationToken).ConfigureAwait(false)).SingleOrDefault()
                           ?? throw new VpnException("Hydra configuration template is not available.");
            var references = HydraTemplate.GatherReferences((JObject) template.ExtractObject()).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            var sections = await QuerySections(location, references, cancellationToken).ConfigureAwait(false);
            var experiments = await _experimentsDiscoverer.QueryConfigurationAsync(location, cancellationToken).ConfigureAwait(false);

            var sdkValues = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase)
            {
                ["device_hash"] = _productInstance.DeviceHash?.Value,
                ["app_version"] = _productInstance.Version?.ToString(),
            };

            return new HydraConfiguration(template, sections, sdkValues, experiments.HydraRpcExperiment.Timeout);
        }

        private async Task<IReadOnlyCollection<Section>> QuerySections(VpnLocation location, IReadOnlyCollection<string> keys, CancellationToken cancellationToken)
        {
            if (keys.Count == 0)
            {
                return new Section[0];
            }

            var sections = await _serviceDiscoverySource.QuerySections(location, keys.Select(key => SectionMetadata.Create(key)).ToImmutableList(), cancellationToken).ConfigureAwait(false);

            // A referenced section that is not served is optional (the template gets an empty
            // object for it); one that is served must be valid.
            return keys.Select(key => sections.Find(key)).Where(section => section != null).Select(section =>
            {
                if (!_validator.ValidateSection(section))
                {
                    throw new VpnException(string.Format(CultureInfo.InvariantCulture, "Hydra configuration section '{0}' is invalid.", section.Metadata.Key));
                }

                return section;
            }).ToArray();
        }
    }
}
