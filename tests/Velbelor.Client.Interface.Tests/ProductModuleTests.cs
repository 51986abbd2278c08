using System.Reflection;
using Foundation.Backend;
using Foundation.Composition;
using Foundation.Extensions;
using Foundation.Networking.Web;
using Foundation.Update;
using HarmonyLib;
using Prism.Events;
using Prism.Modularity;
using Prism.Unity.Ioc;
using Velbelor.Client.Interface.Product;
using Vpn.Client.Interface.Events;
using Vpn.Client.Sdk.Tests;
using Xunit;

namespace Velbelor.Client.Interface.Tests
{
    /// <summary>
    /// The SDK composed by the product's module, with its addresses pointed at a loopback listener.
    /// </summary>
    public class ProductModuleTests
    {
        [Fact]
        public void The_product_module_composes_the_sdk_and_the_updater_it_starts_tells_the_user_through_the_client_notice()
        {
            PatchForMono();
            using (var listener = new Listener())
            {
                SdkHost.PointAddressesAt(listener.Endpoint);
                var container = new UnityContainerExtension();
                var eventAggregator = new EventAggregator();
                string notice = null;
                eventAggregator.GetEvent<NotificationMessageEvent>().Subscribe(message => notice = message);

                // Building the registry creates the service launcher, which takes IServiceNameInfo.
                ((IModule) new VelbelorModule(eventAggregator)).RegisterTypes(container);
                Assert.Equal("IPInformationService", container.Resolve(typeof(IIPInformationService)).GetType().Name);
                Assert.IsAssignableFrom<IApiClient>(container.Resolve(typeof(IApiClient)));
                var registry = (IServiceRegistry) container.Resolve(typeof(IServiceRegistry));
                Assert.Equal("UpdateService", registry.GetInstance<IUpdateService>().GetType().Name);
                registry.GetInstance<IUpdateNotificator>().ShowNotification().Wait();

                Assert.Equal("An update is ready and is being installed.", notice);
            }
        }

        private static void PatchForMono()
        {
            WindowsOnly.Patch();
            // ProductInstance reads its version from the entry assembly, which the test runner lacks.
            var harmony = new Harmony("velbelor.client.interface.tests");
            foreach (var method in new[] { nameof(AssemblyExtensions.GetProductVersionShort), nameof(AssemblyExtensions.GetProductRelease) })
            {
                harmony.Patch(AccessTools.Method(typeof(AssemblyExtensions), method), new HarmonyMethod(typeof(ProductModuleTests), nameof(EntryAssembly)));
            }
        }

        private static void EntryAssembly(ref Assembly assembly) => assembly = assembly ?? typeof(VelbelorModule).Assembly;
    }
}
