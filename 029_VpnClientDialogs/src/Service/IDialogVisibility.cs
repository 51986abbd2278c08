/*
 * Shared flag that DialogService sets on show and clears on dismiss.
 */
namespace Vpn.Client.Dialogs.Service
{
    public interface IDialogVisibility
    {
        bool IsDialogVisible { get; set; }
    }
}
