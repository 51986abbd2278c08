namespace BraroTor.Common.Providers
{
    /// <summary>
    /// Identity of the Windows VPN service of one brand: its service name and the base address its
    /// WCF hosts listen on.
    /// </summary>
    public interface IVPNProviderServiceInfo
    {
        string ServiceBasePath { get; }
        string ServiceName { get; }
        string ServiceDisplayName { get; }
        string ServiceDescription { get; }
    }
}
