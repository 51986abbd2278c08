/*
 * Turns JSON section entries into Section objects. Each entry must be an object holding a "meta"
 * object, and "value" is optional. TryGetSection finds a single key, ignoring case, while
 * EnumerateSections walks every property lazily and skips non-objects with a warning. Both paths
 * go through TryCreateSection, which stamps each section with an expiry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Foundation.Common;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using NLog;

namespace Foundation.ServiceDiscovery.Internal.Providers
{
	internal static class ServiceDiscoveryDocument
	{
		internal const string SectionsKey = "sections";

		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		private const string MetaKey = "meta";
		private const string ValueKey = "value";

		/// <summary>
		/// Returns false with a null section when the key is absent, the value is not an object, or
		/// its meta is invalid.
		/// </summary>
		public static bool TryGetSection(JObject sections, string key, out Section section)
		{
			if (sections.TryGetValue(key, StringComparison.OrdinalIgnoreCase, out var token) &&
			    token.Type == JTokenType.Object && TryCreateSection(key, (JObject) token, out section))
			{
				return true;
			}

			section = null;
			return false;
		}

		public static IEnumerable<Section> EnumerateSections(JObject sections)
		{
			// Enumeration is deferred, so each pass rebuilds the sections with a fresh expiry.
			foreach (var sectionProperty in sections.Properties())
			{
				var sectionBodyToken = sectionProperty.Value;
				if (sectionBodyToken.Type != JTokenType.Object)
				{
					Logger.Warn(CultureInfo.InvariantCulture, "Property '{0}' is not an object", sectionProperty.Name);
					continue;
				}

				var sectionName = sectionProperty.Name;
				var sectionBody = (JObject) sectionBodyToken;
				if (TryCreateSection(sectionName, sectionBody, out var section))
				{
					yield return section;
				}
			}
		}

		public static bool TryCreateSection(string key, JObject body, out Section section)
		{
			var metaToken = body[MetaKey];

			if (metaToken == null || metaToken.Type != JTokenType.Object)
			{
				Logger.Error(CultureInfo.InvariantCulture,
					"Section '{0}' is missing required property '{1}' or it has invalid type", key, MetaKey);

				section = null;
				return false;
			}

			var meta = SectionMetadata.Create(key, metaToken);
			// Overwrites any expiry from the metadata: a section created now expires 15 minutes
			// later, whatever its meta says.
			meta.ExpiresAt = (TimeOffset) (DateTimeOffset.UtcNow + TimeSpan.FromMinutes(15));

			var valueToken = body[ValueKey];
			// A missing value is only traced, and the section is still built with a null value.
			if (valueToken == null)
			{
				Logger.Trace(CultureInfo.InvariantCulture, "Section '{0}' is missing optional property '{1}'",
					key, ValueKey);
			}

			section = new Section(meta, valueToken);
			return true;
		}
	}
}
