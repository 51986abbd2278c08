namespace Vpn.Client.Infrastructure.Initialization
{
    /// <summary>
    /// A service that starts its work (subscriptions, first queries) when the application starts,
    /// after every module has registered its types.
    /// </summary>
    public interface IInitializable
    {
        void Initialize();
    }
}
