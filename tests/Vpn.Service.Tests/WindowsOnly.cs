using System;
using System.IO;
using System.Reflection;
using HarmonyLib;

namespace Vpn.Service.Tests
{
    /// <summary>
    /// Three calls the service makes are Windows-only and throw under Mono: the Network List Manager
    /// COM object (Foundation.Networking's internet check creates it), the RAS phone-book entries
    /// (the IPsec protocol reads them when it is created) and the access rights of the engine's
    /// storage folder (the Hydra launcher sets them). Under Mono the tests answer them (connected,
    /// without the COM object; no entries; the folder as it is), so the rest runs as it would on
    /// Windows. On .NET Framework nothing is patched.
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
                var folderRights = typeof(Foundation.Update.UpdateModule).Assembly.GetType("Foundation.FileSystemSecurity.FileSystemSecurityExtensions");
                harmony.Patch(AccessTools.Method(folderRights, "EnsureCurrentUserFullAccessRights", new[] { typeof(DirectoryInfo) }),
                    new HarmonyMethod(typeof(WindowsOnly), nameof(AsItIs)));
                _patched = true;
            }
        }

        private static bool Skip() => false;

        private static bool NoEntries(MethodBase __originalMethod, ref object __result)
        {
            __result = Array.CreateInstance(((MethodInfo) __originalMethod).ReturnType.GetElementType(), 0);
            return false;
        }

        private static bool AsItIs(DirectoryInfo directoryInfo, ref DirectoryInfo __result)
        {
            __result = directoryInfo;
            return false;
        }

        private static bool Connected(ref bool __result)
        {
            __result = true;
            return false;
        }
    }
}
