using System;
using System.Reflection;
using HarmonyLib;

namespace Vpn.Service.Tests
{
    /// <summary>
    /// Two calls the service's composition makes are Windows-only and throw under Mono: the Network
    /// List Manager COM object (Foundation.Networking's internet check creates it) and the RAS
    /// phone-book entries (the IPsec protocol reads them when it is created). Under Mono the tests
    /// answer both (connected, without the COM object; no entries), so the rest of the composition
    /// runs as it would on Windows. On .NET Framework nothing is patched.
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

                var harmony = new Harmony("vpn.service.tests");
                var strategy = typeof(Foundation.Networking.NetworkingModule).Assembly
                    .GetType("Foundation.Networking.Internet.NetworkAwarenessServiceInternetConnectionCheckingStrategy");
                harmony.Patch(AccessTools.Constructor(strategy), new HarmonyMethod(typeof(WindowsOnly), nameof(Skip)));
                harmony.Patch(AccessTools.PropertyGetter(strategy, "IsConnectedToInternet"), new HarmonyMethod(typeof(WindowsOnly), nameof(Connected)));
                var entryCatalog = typeof(Foundation.Vpn.Ipsec.IpsecModule).Assembly.GetType("Foundation.Vpn.Ipsec.Ras.Internal.EntryCatalog");
                harmony.Patch(AccessTools.Method(entryCatalog, "GetEntryNames"), new HarmonyMethod(typeof(WindowsOnly), nameof(NoEntries)));
                _patched = true;
            }
        }

        private static bool Skip() => false;

        private static bool NoEntries(MethodBase __originalMethod, ref object __result)
        {
            __result = Array.CreateInstance(((MethodInfo) __originalMethod).ReturnType.GetElementType(), 0);
            return false;
        }

        private static bool Connected(ref bool __result)
        {
            __result = true;
            return false;
        }
    }
}
