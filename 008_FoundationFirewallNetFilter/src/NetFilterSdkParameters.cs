/*
 * Carries the driver name for the NetFilter SDK, with a shared Default instance that the
 * composition module registers. The constructor rejects an empty name.
 */
using Foundation.Annotations;

namespace Foundation.Firewall.NetFilter
{
    public sealed class NetFilterSdkParameters : INetFilterSdkParameters
    {
        public static readonly INetFilterSdkParameters Default = new NetFilterSdkParameters("netfilter2");

        public NetFilterSdkParameters([NotNull]string driverName)
        {
            Check.NotEmpty(driverName, nameof(driverName));

            DriverName = driverName;
        }

        public string DriverName { get; }

        /// <summary>
        /// Fixed at 0 for every instance. There is no setter or constructor argument to change it.
        /// </summary>
        public uint HandlerThreads => 0;
    }
}
