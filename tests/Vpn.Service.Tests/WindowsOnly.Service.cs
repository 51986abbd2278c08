using System;
using System.IO;
using System.Reflection;
using HarmonyLib;

/// <summary>
/// The service's own Windows-only calls: the RAS phone-book entries (the IPsec protocol reads them
/// when it is created) and the access rights of the engine's storage folder (the Hydra launcher
/// sets them); the tests answer no entries and the folder as it is.
/// </summary>
internal static partial class WindowsOnly
{
    static partial void PatchOwn(Harmony harmony)
    {
        var entryCatalog = typeof(Foundation.Vpn.Ipsec.IpsecModule).Assembly.GetType("Foundation.Vpn.Ipsec.Ras.Internal.EntryCatalog");
        harmony.Patch(AccessTools.Method(entryCatalog, "GetEntryNames"), new HarmonyMethod(typeof(WindowsOnly), nameof(NoEntries)));
        var folderRights = typeof(Foundation.Update.UpdateModule).Assembly.GetType("Foundation.FileSystemSecurity.FileSystemSecurityExtensions");
        harmony.Patch(AccessTools.Method(folderRights, "EnsureCurrentUserFullAccessRights", new[] { typeof(DirectoryInfo) }),
            new HarmonyMethod(typeof(WindowsOnly), nameof(AsItIs)));
    }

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
}
