/*
 * Exposes screen-view tracking by screen name to the client.
 */
namespace Vpn.Client.Services.Analytics
{
    public interface IAnalyticsService
    {
        void ScreenView(string screenName);
    }
}
