using System.ServiceProcess;
using Calmedor.VpnService.Service;

namespace Calmedor.VpnService
{
    class CalmedorVpnService : ServiceBase
    {
        private readonly InterfaceManager manager;

        public CalmedorVpnService()
        {
            ServiceName = InterfaceManager.Name;
            manager = new InterfaceManager();
        }

        /// <summary>
        /// The hub watches the network and takes its external adapter, the connection is made, and
        /// then the contracts are served.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Program.Context.RunOnInit();
            Program.Context.CreateConnection();
            manager.StartHosts();
        }

        protected override void OnStop()
        {
            manager.StopHosts();
            Program.Context.FreeFirewall();
        }
    }
}
