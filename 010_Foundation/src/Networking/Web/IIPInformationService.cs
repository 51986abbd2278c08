/*
 * Declares an asynchronous, cancellable lookup that returns information about an IP address.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Networking.Web
{
    public interface IIPInformationService
    {
        Task<IIPInformation> GetIPInformationAsync(CancellationToken cancellationToken);
    }
}
