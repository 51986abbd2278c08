using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using BraroTor.Common;

namespace vpnsvc
{
    static class Program
    {
        /// <summary>
        /// Without arguments the service control manager runs the service. The clients run
        /// "-i -start" (install, then start) or "-start" elevated.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                ServiceBase.Run(new VPNService());
                return;
            }

            if (args.Contains("-i"))
                ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });

            if (args.Contains("-start"))
            {
                using (var controller = new ServiceController(CommonNinjectBindings.ProviderServiceInfo.ServiceName))
                    controller.Start();
            }
        }
    }
}
