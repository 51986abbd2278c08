/*
 * Reads the "experiments" section as typed ExperimentsData for the generic discoverer; the default
 * is rebuilt on each read and carries a fixed speed test config URL with the Hydra block at its
 * defaults.
 */
#region

using System;

#endregion

namespace Foundation.ServiceDiscovery.Experiments
{
    internal sealed class ExperimentsDiscoverer : ServiceConfigurationDiscoverer<ExperimentsData>
    {
        public ExperimentsDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override ExperimentsData DefaultConfiguration => new ExperimentsData
        {
            OoklaSpeedTestConfigUrl = new Uri("https://www.speedtest.net/api/embed/YOUR_EMBED_ID/config")
        };

        protected override string SectionKey => "experiments";
    }
}
