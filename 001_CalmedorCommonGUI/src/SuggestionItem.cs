/*
 * A searchable entry with a display name and an optional element. SuggestionProvider fills in
 * ContainerHolder when it returns the item as a match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calmedor.Common.GUI.Helpers;

namespace Calmedor.Common.GUI
{
    public class SuggestionItem
    {
        private readonly string name;
        private readonly FrameworkElement element;
        private SuggestionContainerHolder containerHolder;

        public static SuggestionItem FromParentTabItem(Control element)
        {
            var tabItem = element.FindLogicalParent<TabItem>();
            // Uses a string header when there is one. Otherwise it uses the tab's Tag, which
            // Convert.ToString turns into an empty string when the Tag is null.
            if (tabItem.Header is string header)
            {
                return new SuggestionItem(header, default);
            }

            return new SuggestionItem(Convert.ToString(tabItem.Tag), default);
        }

        public SuggestionItem(string name, FrameworkElement element, string prefix = null)
        {
            this.element = element;
            // For example, the prefix "Audio" and the name "Volume" give "Audio/Volume".
            this.name = prefix == null ? name : $"{prefix}/{name}";
        }

        public string Name => this.name;
        public FrameworkElement Element => this.element;

        public SuggestionContainerHolder ContainerHolder
        {
            // Overwritten each time SuggestionProvider yields this item.
            get => this.containerHolder;
            set => this.containerHolder = value;
        }
    }
}
