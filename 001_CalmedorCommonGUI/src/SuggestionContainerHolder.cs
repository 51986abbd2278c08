/*
 * Groups the outer tab, the optional inner tab control and tab, and the suggestion container that
 * a search hit came from.
 */
using System.Windows.Controls;

namespace Calmedor.Common.GUI
{
    public class SuggestionContainerHolder
    {
        private readonly TabItem outerTab;
        /// <summary>
        /// May be null. SuggestionProvider then treats the container as having no inner tab control
        /// to check.
        /// </summary>
        private readonly TabControl innerTabControl;
        private readonly TabItem innerTab;
        private readonly ISuggestionContainer container;

        public SuggestionContainerHolder(TabItem outerTab, TabControl innerTabControl, TabItem innerTab, ISuggestionContainer container)
        {
            this.outerTab = outerTab;
            this.innerTabControl = innerTabControl;
            this.innerTab = innerTab;
            this.container = container;
        }

        public TabItem OuterTab => this.outerTab;
        public TabControl InnerTabControl => this.innerTabControl;
        public TabItem InnerTab => this.innerTab;

        public ISuggestionContainer Container => this.container;
    }
}
