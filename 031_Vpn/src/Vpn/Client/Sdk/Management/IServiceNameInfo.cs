/*
 * Exposes a service's name and its executable's name as read-only strings.
 */
using JetBrains.Annotations;

namespace Vpn.Client.Sdk.Management
{
    [UsedImplicitly]
    public interface IServiceNameInfo
    {
        string ServiceName { get; }

        string ServiceExecutableName { get; }
    }
}
