/*
 * Declares the read-only text values a VPN provider supplies: titles, names, a support URL and
 * fixed login credentials.
 */
using System;


namespace BraroTor.Client.Common.API
{
    public interface IVPNProvider
    {
        String AppTitle { get; }
        String AppName { get; }
        String ProviderName { get; }
        String SupportUrl { get; }
        String HardcodedUsername { get; }
        String HardcodedPassword { get; }
    }
}
