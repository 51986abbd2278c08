/*
 * Carries one dialog request through ShowDialogEvent: the view name, which Check.NotEmpty requires
 * to be non-empty, optional navigation parameters, and whether the dialog hides itself after the
 * delay.
 */
using Foundation.Annotations;
using Prism.Regions;

namespace Vpn.Client.Dialogs.Service
{
    internal sealed class ShowDialogEventArgs
    {
        public ShowDialogEventArgs(
            string name,
            NavigationParameters parameters = null,
            bool autohide = false)
        {
            Name = Check.NotEmpty(name, nameof(name));
            Parameters = parameters;
            Autohide = autohide;
        }

        public NavigationParameters Parameters { get; set; }

        public string Name { get; set; }

        public bool Autohide { get; set; }
    }
}
