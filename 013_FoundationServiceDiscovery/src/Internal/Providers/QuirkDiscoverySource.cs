/*
 * Lets locally configured quirk sections override what the wrapped discovery source returns. For
 * each requested section it looks for a body under "sections", first in the entry for the virtual
 * location and then in the default entry. Bodies that are found are built into sections here. Only
 * the rest are requested from the next source. The two sets are then merged by key, ignoring case,
 * and a quirked section wins over a downloaded one. When nothing is quirked, the original request
 * is passed through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Debugging;
using Foundation.Common.Vpn;
using JetBrains.Annotations;
using NLog;

namespace Foundation.ServiceDiscovery.Internal.Providers
{
	[UsedImplicitly]
	internal sealed class QuirkDiscoverySource : IServiceDiscoverySource
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		public QuirkDiscoverySource(IServiceDiscoverySource nextSource)
		{
			NextSource = Check.NotNull(nextSource, nameof(nextSource));
		}

		private IServiceDiscoverySource NextSource { get; }

		[ItemNotNull]
		public async Task<ICollection<Section>> QuerySections(VpnLocation virtualLocation,
			IReadOnlyCollection<SectionMetadata> items, CancellationToken cancellationToken)
		{
			// A location-specific override is consulted only for a defined location; the
			// null-conditional access makes a missing location entry yield null, so lookup falls
			// back to the default sections.
			var locationSection = virtualLocation.IsDefined
				? ServiceDiscoveryQuirks[virtualLocation.Code]?["sections"]
				: null;
			var defaultSection = ServiceDiscoveryQuirks["sections"];

			var sections = new List<Section>();
			var itemsToDownload = new List<SectionMetadata>();

			foreach (var sectionMetadata in items)
			{
				var sectionKey = sectionMetadata.Key;
				// The location body takes precedence over the default body; when neither holds the
				// key, the body is null and the item is queued for the next source.
				var sectionBody = locationSection?.Get<Newtonsoft.Json.Linq.JObject>(sectionKey).Value
				                  ?? defaultSection.Get<Newtonsoft.Json.Linq.JObject>(sectionKey).Value;

				if (sectionBody == null)
				{
					itemsToDownload.Add(sectionMetadata);
					continue;
				}

				var sectionFilter = sectionMetadata.Key;

				// A quirk body that fails TryCreateSection is neither added nor queued for
				// download, so that section is absent from the result.
				if (ServiceDiscoveryDocument.TryCreateSection(sectionFilter, sectionBody, out var section))
				{
					Logger.Warn(CultureInfo.InvariantCulture, "[{0}]: Section '{1}' is quirked", virtualLocation,
						sectionFilter);
					sections.Add(section);
				}
			}

			// Nothing was quirked, so the full original request is delegated as is.
			if (itemsToDownload.Count == items.Count)
			{
				return await NextSource
					.QuerySections(virtualLocation, items, cancellationToken)
					.ConfigureAwait(false);
			}

			var overriddenSections = await NextSource
				.QuerySections(virtualLocation, itemsToDownload, cancellationToken)
				.ConfigureAwait(false);

			// ToDictionary throws if the next source returns two sections whose keys differ only
			// in case.
			var result = overriddenSections.ToDictionary(x => x.Metadata.Key, x => x,
				StringComparer.OrdinalIgnoreCase);

			foreach (var section in sections)
			{
				// Indexer assignment replaces a downloaded section that has the same key instead
				// of adding a duplicate.
				result[section.Metadata.Key] = section;
			}

			return result.Values;
		}

		/// <summary>
		/// This is a static field, so the "sd" container is looked up once for the type and shared
		/// by every instance.
		/// </summary>
		private static readonly QuirkContainer ServiceDiscoveryQuirks = Quirks.Instance["sd"];
	}
}
