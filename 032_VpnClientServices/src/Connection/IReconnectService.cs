/*
 * Exposes a CanReconnect flag and an asynchronous ReconnectAsync operation.
 */
using System.Threading.Tasks;
using Foundation.Annotations;

namespace Vpn.Client.Services.Connection
{
    public interface IReconnectService
    {
        bool CanReconnect { get; }

        Task ReconnectAsync();
    }
}
