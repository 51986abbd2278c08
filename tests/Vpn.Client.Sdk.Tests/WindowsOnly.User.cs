using System.Security.Principal;
using HarmonyLib;

/// <summary>
/// The SDK's own Windows-only call: ServiceLauncher reads the user's SID (WindowsIdentity.User)
/// when the registry creates it; the tests answer a user SID.
/// </summary>
internal static partial class WindowsOnly
{
    static partial void PatchOwn(Harmony harmony)
    {
        harmony.Patch(AccessTools.PropertyGetter(typeof(WindowsIdentity), nameof(WindowsIdentity.User)),
            new HarmonyMethod(typeof(WindowsOnly), nameof(User)));
    }

    private static bool User(ref SecurityIdentifier __result)
    {
        __result = new SecurityIdentifier("S-1-5-21-1000-2000-3000-1001");
        return false;
    }
}
