using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.ServiceDiscovery;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// The engine's configuration for one connection: the served template and the sections it
    /// references ("#name"), the SDK values it names ("$name"), the authorization string and the
    /// bypass domains. The JSON handed to the engine is populated from these on each ToString.
    /// </summary>
    internal sealed class HydraConfiguration
    {
        private const string AuthorizationStringKey = "auth_string";

        private readonly Section _template;
        private readonly IReadOnlyCollection<Section> _sections;
        private readonly IReadOnlyDictionary<string, JToken> _sdkValues;
        private IReadOnlyCollection<string> _bypassDomains = new string[0];

        public HydraConfiguration([NotNull] Section template, [NotNull] IReadOnlyCollection<Section> sections, [NotNull] IReadOnlyDictionary<string, JToken> sdkValues, TimeSpan rpcTimeout)
        {
            _template = Check.NotNull(template, nameof(template));
            _sections = Check.NotNull(sections, nameof(sections));
            _sdkValues = Check.NotNull(sdkValues, nameof(sdkValues));
            RpcTimeout = rpcTimeout;
        }

        /// <summary>
        /// How long the engine has to get ready after it is launched.
        /// </summary>
        public TimeSpan RpcTimeout { get; }

        public string AuthorizationString { get; set; }

        /// <summary>
        /// Domains whose DNS queries the engine answers outside the tunnel.
        /// </summary>
        public void SetBypassDomains([NotNull] IEnumerable<string> domains)
        {
            _bypassDomains = Check.NotNull(domains, nameof(domains)).ToArray();
        }

        /// <summary>
        /// The template and each section it references, by section key.
        /// </summary>
        public DynamicBag CreateServiceDiscoveryContent()
        {
            var content = new DynamicBag();
            foreach (var section in new[] { _template }.Concat(_sections))
            {
                content.Add(new KeyValuePair<string, object>(section.Metadata.Key, section.ExtractObject()));
            }

            return content;
        }

        /// <summary>
        /// Throws InvalidApplicationException when the template lacks its transport module or its
        /// DNS proxy rules.
        /// </summary>
        public void Validate()
        {
            var template = (JObject) _template.ExtractObject();
            HydraTemplate.GetTransportObject(template);
            HydraTemplate.GetDnsProxyRulesArray(template);
        }

        /// <summary>
        /// The populated JSON; indented for reading in a log, compact for the engine.
        /// </summary>
        public string ToString(bool indented)
        {
            var parameters = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
            foreach (var section in _sections)
            {
                parameters[section.Metadata.Key] = section.ExtractObject();
            }

            foreach (var sdkValue in _sdkValues)
            {
                parameters[sdkValue.Key] = sdkValue.Value;
            }

            parameters[AuthorizationStringKey] = AuthorizationString;

            var output = HydraTemplate.Populate((JObject) _template.ExtractObject(), parameters).Output;
            if (_bypassDomains.Count > 0)
            {
                // Ahead of the default rule, so these names are resolved outside the tunnel.
                HydraTemplate.GetDnsProxyRulesArray(output).AddFirst(new JObject
                {
                    ["type"] = "bypass",
                    ["domains"] = new JArray(_bypassDomains),
                });
            }

            return output.ToString(indented ? Formatting.Indented : Formatting.None);
        }

        public override string ToString()
        {
            return ToString(false);
        }
    }
}
