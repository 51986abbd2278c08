using Vpn.Client.Interface.ViewModels;

namespace Vpn.Client.Interface.Common
{
    /// <summary>
    /// Base of the popup (folder) screens shown in the dialog region; closing one dismisses it.
    /// </summary>
    internal abstract class FolderViewModel : ClientViewModelBase
    {
    }
}
