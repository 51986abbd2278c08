/*
 * Downloads the file described by an UpdateInfo, with a cancellation token, and deletes the update
 * file on request.
 */
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.ServiceDiscovery.Update;

namespace Foundation.Update
{
    internal interface IUpdateFileDownloader
    {
        Task Download([NotNull] UpdateInfo updateInfo, CancellationToken cancellationToken);

        void DeleteUpdateFile();
    }
}
