/*
 * Searches suggestion containers lazily. Visibility is checked only when the result is enumerated,
 * so hidden tabs, containers and elements are skipped as they stand at that moment.
 */
using System.Collections;
using System.Collections.Generic;

namespace Calmedor.Common.GUI
{
    public class SuggestionProvider : Controls.Quicoly.ISuggestionProvider
    {
        private readonly IEnumerable<SuggestionContainerHolder> containers;

        public SuggestionProvider(IEnumerable<SuggestionContainerHolder> containers)
        {
            this.containers = containers;
        }

        public IEnumerable GetSuggestions(string filter)
        {
            // An empty or whitespace-only filter gives an empty sequence.
            if (string.IsNullOrWhiteSpace(filter))
            {
                yield break;
            }

            foreach (var container in this.containers)
            {
                if (container.InnerTabControl != null &&
                    container.InnerTabControl.Visibility != System.Windows.Visibility.Visible)
                {
                    continue;
                }

                // The container must be a ContentControl, or this cast throws.
                if (((System.Windows.Controls.ContentControl)container.Container).Visibility != System.Windows.Visibility.Visible)
                {
                    continue;
                }

                foreach (var item in container.Container.GetItems())
                {
                    // Items with no element are always considered visible.
                    if (item.Element != null && item.Element.Visibility != System.Windows.Visibility.Visible)
                    {
                        continue;
                    }

                    // A case-insensitive substring match, so the filter "vol" matches
                    // "Audio/Volume".
                    if (item.Name.IndexOf(filter, System.StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        continue;
                    }

                    item.ContainerHolder = container;
                    yield return item;
                }
            }
        }
    }
}
