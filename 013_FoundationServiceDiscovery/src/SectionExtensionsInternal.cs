/*
 * Finds a section in a collection by metadata key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery
{
  public static class SectionExtensionsInternal
  {
    public static Section Find([NotNull] this ICollection<Section> sections, [NotNull] string key)
    {
      Check.NotNull(sections, nameof(sections));

      // Returns the first case-insensitive key match, or null; a null key matches null keys.
      return sections.FirstOrDefault(x => string.Equals(x.Metadata.Key, key, StringComparison.OrdinalIgnoreCase));
    }
  }
}
