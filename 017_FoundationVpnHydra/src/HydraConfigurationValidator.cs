using System;
using Foundation.Annotations;
using Foundation.ServiceDiscovery;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// A section is usable in the engine's configuration when its value is a JSON object (or a
    /// string holding one).
    /// </summary>
    internal sealed class HydraConfigurationValidator : IHydraConfigurationValidator
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public bool ValidateSection(Section section)
        {
            Check.NotNull(section, nameof(section));
            try
            {
                if (section.ExtractObject() is JObject)
                {
                    return true;
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is JsonException)
            {
                Logger.Warn(e, "Section '{0}' can't be read.", section.Metadata.Key);
                return false;
            }

            Logger.Warn("Section '{0}' is not an object.", section.Metadata.Key);
            return false;
        }
    }
}
