using System.ServiceProcess;

namespace Vpn.Service
{
    internal static class Program
    {
        /// <summary>
        /// The service control manager starts the program without arguments and hands the client's
        /// start arguments to <see cref="VpnService.OnStart"/>. Started with arguments
        /// (--ready &lt;event&gt; --stop &lt;event&gt; [--sid &lt;user SID&gt;]), it runs in the console
        /// until the stop event is signalled.
        /// </summary>
        private static void Main(string[] args)
        {
            var product = new ServiceProduct();
            if (args.Length == 0)
            {
                ServiceBase.Run(new VpnService(product));
                return;
            }

            using (var runner = ServiceRunner.Start(ServiceArguments.Parse(args), product))
            {
                runner.StopEvent.WaitOne();
            }
        }
    }
}
