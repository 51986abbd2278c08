using System.Globalization;
using System.ServiceProcess;
using System.Threading;

namespace Vpn.Service
{
    /// <summary>
    /// The Windows service: starts the runner with the client's start arguments and stops when the
    /// service control manager or the client's stop event asks.
    /// </summary>
    internal sealed class VpnService : ServiceBase
    {
        private readonly ServiceProduct _product;
        private ServiceRunner _runner;
        private RegisteredWaitHandle _stopWait;

        public VpnService(ServiceProduct product)
        {
            _product = product;
            // The name the client's launcher starts it by: "<name>Svc_<major.minor.build>".
            ServiceName = string.Format(CultureInfo.InvariantCulture, "{0}Svc_{1}", product.PrimaryCanonicalName, product.Version.ToString(3));
        }

        protected override void OnStart(string[] args)
        {
            _runner = ServiceRunner.Start(ServiceArguments.Parse(args), _product);
            _stopWait = ThreadPool.RegisterWaitForSingleObject(_runner.StopEvent, (state, timedOut) => Stop(), null, Timeout.Infinite, true);
        }

        protected override void OnStop()
        {
            _stopWait?.Unregister(null);
            _runner?.Dispose();
            _runner = null;
        }
    }
}
