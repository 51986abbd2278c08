// The files of this part import this namespace, into which Types.cs ported the NetFilter SDK's
// types. Those types and the NFAPI class now come from the nfapinet stand-in (stubs/nfapinet),
// which the project imports as a whole; the namespace stays declared so the imports resolve.
namespace Foundation.NetFilterSdk.Interop
{
}
