using System.Security.Principal;
using HarmonyLib;

namespace Vpn.Client.Sdk.Tests
{
    /// <summary>
    /// Two calls the composition makes are Windows-only and throw under Mono: WindowsIdentity.User
    /// (ServiceLauncher reads the user's SID when the registry creates it) and the Network List
    /// Manager COM object (Foundation.Networking's internet check creates it for INetworkEvents).
    /// Under Mono the tests answer both (a user SID; connected, without the COM object), so the rest
    /// of the composition runs as it would on Windows. On .NET Framework nothing is patched.
    /// </summary>
    internal static class WindowsOnly
    {
        private static readonly object Lock = new object();
        private static bool _patched;

        public static void Patch()
        {
            lock (Lock)
            {
                if (_patched || System.Type.GetType("Mono.Runtime") == null)
                {
                    return;
                }

                var harmony = new Harmony("vpn.client.sdk.tests");
                harmony.Patch(AccessTools.PropertyGetter(typeof(WindowsIdentity), nameof(WindowsIdentity.User)),
                    new HarmonyMethod(typeof(WindowsOnly), nameof(User)));

                var strategy = typeof(Foundation.Networking.NetworkingModule).Assembly.GetType("Foundation.Networking.Internet.NetworkAwarenessServiceInternetConnectionCheckingStrategy");
                harmony.Patch(AccessTools.Constructor(strategy), new HarmonyMethod(typeof(WindowsOnly), nameof(Skip)));
                harmony.Patch(AccessTools.PropertyGetter(strategy, "IsConnectedToInternet"),
                    new HarmonyMethod(typeof(WindowsOnly), nameof(Connected)));
                _patched = true;
            }
        }

        private static bool User(ref SecurityIdentifier __result)
        {
            __result = new SecurityIdentifier("S-1-5-21-1000-2000-3000-1001");
            return false;
        }

        private static bool Skip() => false;

        private static bool Connected(ref bool __result)
        {
            __result = true;
            return false;
        }
    }
}
