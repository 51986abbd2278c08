using Foundation.Annotations;
using Newtonsoft.Json.Linq;

namespace Foundation.ServiceDiscovery.Internal.Embedded
{
    /// <summary>
    /// The metadata of an embedded section as written in the resource: its key and its metadata
    /// JSON.
    /// </summary>
    internal sealed class RawSectionMetadata
    {
        public RawSectionMetadata([NotNull] string key, [NotNull] string metaJson)
        {
            Key = Check.NotEmpty(key, nameof(key));
            MetaJson = Check.NotNull(metaJson, nameof(metaJson));
        }

        public string Key { get; }

        public string MetaJson { get; }
    }

    /// <summary>
    /// A section embedded in the program as JSON text; it is parsed into a new
    /// <see cref="Section"/> each time one is asked for.
    /// </summary>
    internal sealed class RawSection
    {
        public RawSection([NotNull] RawSectionMetadata metadata, [NotNull] string json)
        {
            Metadata = Check.NotNull(metadata, nameof(metadata));
            Json = Check.NotNull(json, nameof(json));
        }

        public RawSectionMetadata Metadata { get; }

        public string Json { get; }

        public Section ToSection() => new Section(SectionMetadata.Create(Metadata.Key, JToken.Parse(Metadata.MetaJson)), JToken.Parse(Json));
    }
}
