using HarmonyLib;

/// <summary>
/// Calls the tests' code makes that are Windows-only and throw under Mono: here the Network List
/// Manager COM object (Foundation.Networking's internet check creates it for INetworkEvents), and
/// each test project's own in its part. Under Mono the tests answer them (connected, without the
/// COM object), so the rest runs as it would on Windows. On .NET Framework nothing is patched.
/// Shared by the Vpn.Client.Sdk, Velbelor.Client.Interface and Vpn.Service tests.
/// </summary>
internal static partial class WindowsOnly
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

            var harmony = new Harmony(nameof(WindowsOnly));
            var strategy = typeof(Foundation.Networking.NetworkingModule).Assembly.GetType("Foundation.Networking.Internet.NetworkAwarenessServiceInternetConnectionCheckingStrategy");
            harmony.Patch(AccessTools.Constructor(strategy), new HarmonyMethod(typeof(WindowsOnly), nameof(Skip)));
            harmony.Patch(AccessTools.PropertyGetter(strategy, "IsConnectedToInternet"),
                new HarmonyMethod(typeof(WindowsOnly), nameof(Connected)));
            PatchOwn(harmony);
            _patched = true;
        }
    }

    static partial void PatchOwn(Harmony harmony);

    private static bool Skip() => false;

    private static bool Connected(ref bool __result)
    {
        __result = true;
        return false;
    }
}
