using System;

namespace Foundation.Common.Data.Persistence.Registry
{
    /// <summary>
    /// A data container backed by one registry key; disposing it closes the key.
    /// </summary>
    public interface IRegistryDataContainer : IDataContainer, IDisposable
    {
    }
}
