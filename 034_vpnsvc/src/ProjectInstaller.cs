using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using BraroTor.Common;

namespace vpnsvc
{
    /// <summary>
    /// Registers the service under the provider's names, running as LocalSystem and started with
    /// Windows.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            var info = CommonNinjectBindings.ProviderServiceInfo;
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = info.ServiceName,
                DisplayName = info.ServiceDisplayName,
                Description = info.ServiceDescription,
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}
