/*
 * Event that carries an array of arrived sections, rejected if null.
 */
using Foundation.Annotations;
using Foundation.Common.Events;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery
{
	internal sealed class SectionsArrivedEvent : EventBase
	{
		public SectionsArrivedEvent([NotNull] Section[] sections)
		{
			// Keeps the caller's array, not a copy.
			Sections = Check.NotNull(sections, nameof(sections));
		}

		public Section[] Sections { get; }
	}
}
