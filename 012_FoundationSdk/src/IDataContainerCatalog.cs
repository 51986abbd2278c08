/*
 * Exposes two data containers, named for user and system storage.
 */
using Foundation.Common.Data.Persistence;

namespace Foundation.Sdk
{
    public interface IDataContainerCatalog
    {
        IDataContainer UserDataContainer { get; }

        IDataContainer SystemDataContainer { get; }
    }
}
