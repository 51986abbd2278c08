using Prism.Ioc;
using Prism.Modularity;

namespace Vpn.Client.Dialogs
{
    /// <summary>
    /// Prism module for the dialogs. It registers nothing when initialized.
    /// </summary>
    public sealed class DialogsModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
