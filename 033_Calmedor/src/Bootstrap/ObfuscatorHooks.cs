// Stand-ins for two runtime helpers the obfuscator injected and the sources lack: the loader of its
// embedded assemblies and its preparation hook, which VpnFirewall's rule factories and
// PublicNetworkAdapter call from their constructors. Both do nothing here.
namespace Bootstrap
{
    internal static class EmbeddedAssemblyLoader
    {
        internal static void EnsureInitialized()
        {
        }
    }

    internal static class PreparationHook
    {
        internal static void Prepare()
        {
        }
    }
}
