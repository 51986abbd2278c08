using System;
using System.Collections.Generic;

namespace Foundation.Composition
{
    /// <summary>
    /// The built registry. Disposing it disposes the singletons it created, in reverse order of creation.
    /// </summary>
    public interface IServiceRegistry : IDisposable, IAsyncDisposable
    {
        object GetInstance(Type serviceType);

        IEnumerable<object> GetAllInstances(Type serviceType);

        bool IsRegistered(Type serviceType);
    }
}
