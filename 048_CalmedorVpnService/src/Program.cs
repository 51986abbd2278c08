using System.ServiceProcess;
using Calmedor.VpnLib;

namespace Calmedor.VpnService
{
    static class Program
    {
        /// <summary>
        /// The hub every contract's service class works on.
        /// </summary>
        internal static ServiceContext Context;

        /// <summary>
        /// The service control manager runs the service; the hub is made first.
        /// </summary>
        static void Main()
        {
            Context = new ServiceContext();
            ServiceBase.Run(new CalmedorVpnService());
        }
    }
}
