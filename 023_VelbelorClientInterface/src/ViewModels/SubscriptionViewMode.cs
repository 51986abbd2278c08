namespace Velbelor.Client.Interface.ViewModels
{
    /// <summary>
    /// What brought the user to the subscription screen: the general offer, or a data allowance
    /// notice.
    /// </summary>
    public enum SubscriptionViewMode
    {
        General,
        Bandwidth
    }
}
