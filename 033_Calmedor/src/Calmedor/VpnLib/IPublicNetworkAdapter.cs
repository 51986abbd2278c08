namespace Calmedor.VpnLib
{
    /// <summary>
    /// What the service's network contract reads from the external adapter.
    /// </summary>
    public interface IPublicNetworkAdapter
    {
        string MacAddress { get; }

        void FlushArpCache();
    }
}
