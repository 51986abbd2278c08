/*
 * Linking states; ApplicationSettingsService resets undefined stored values to NotLinked.
 */
namespace Vpn.Client.Services.Linking
{
    public enum DeviceLinkingStatus
    {
        NotLinked,
        WaitingForConfirmation,
        Confirmed
    }
}
