using System.Threading.Tasks;

namespace Foundation.Update
{
    /// <summary>
    /// Stand-alone update service for services that would prefer to have the update service as a separate component.
    /// </summary>
    public interface IUpdateService
    {
        /// <summary>
        /// Initializes the service with options provided.
        /// </summary>
        Task Initialize();
    }
}
