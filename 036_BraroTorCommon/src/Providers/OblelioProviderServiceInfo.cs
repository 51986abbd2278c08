using BraroTor.Common.Providers;

namespace GardeRo.Providers
{
    /// <summary>
    /// Names the Windows service and its local named-pipe endpoint.
    /// </summary>
    public class OblelioProviderServiceInfo : IVPNProviderServiceInfo
    {
        public OblelioProviderServiceInfo()
        {
        }

        public string ServiceBasePath
        {
            get { return "net.pipe://localhost/LorlaVikService"; }
        }

        public string ServiceName
        {
            get { return "lorlaviksvc"; }
        }

        public string ServiceDisplayName
        {
            get { return "Valvidex VPN Service"; }
        }

        public string ServiceDescription
        {
            get { return "Provides network services for LorlaVik."; }
        }
    }
}
