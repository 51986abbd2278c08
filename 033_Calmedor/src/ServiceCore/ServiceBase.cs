using Calmedor.VpnLib.Vpn;

namespace ServiceCore
{
    /// <summary>
    /// The hub the engine's parts reach each other through: the watchers read the live connection
    /// from it.
    /// </summary>
    public abstract class ServiceBase
    {
        public abstract Connection Connection { get; }
    }
}
