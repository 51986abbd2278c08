// Stand-in for Prism's IContainerExtension: one container seen both as registry and as provider.
using System;

namespace Prism.Ioc
{
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    /// <summary>
    /// Lets region navigation find the view type registered for a navigation name.
    /// </summary>
    internal interface IContainerInfo
    {
        /// <summary>
        /// The type registered for navigation under <paramref name="name"/>, or null.
        /// </summary>
        Type GetRegistrationType(string name);
    }
}
