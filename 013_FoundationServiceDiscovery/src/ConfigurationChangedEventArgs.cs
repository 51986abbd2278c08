/*
 * Holds the sections of a configuration change that carry a value, indexed by metadata key, so a
 * handler can ask whether one section changed and get it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery
{
	/// <summary>
	/// Describes a configuration section changed event. Note that ONLY the changed section(s) are included.
	/// </summary>
	public sealed class ConfigurationChangedEventArgs : EventArgs
	{
		private readonly Dictionary<string, Section> _changedSections;

		internal ConfigurationChangedEventArgs([NotNull] IEnumerable<Section> sections)
		{
			Check.NotNull(sections, nameof(sections));

			// Valueless sections are dropped; a repeated key makes ToDictionary throw; key lookup
			// is case-sensitive.
			_changedSections = sections.Where(section => section.HasValue)
									   .ToDictionary(section => section.Metadata.Key);
		}

		public bool IsSectionChanged([NotNull] string sectionKey, out Section section)
		{
			Check.NotNull(sectionKey, nameof(sectionKey));

			return _changedSections.TryGetValue(sectionKey, out section);
		}
	}
}
