using System;
using System.IO;
using System.Security;
using Foundation.Annotations;

namespace Foundation.Common.Data.Persistence.Registry
{
    public static class RegistryDataContainerFactoryExtensions
    {
        /// <summary>
        /// Opens the key like Open; false when it cannot be opened (access denied, I/O).
        /// </summary>
        public static bool TryOpen([NotNull] this IRegistryDataContainerFactory factory, string name, bool readOnly, out IRegistryDataContainer container)
        {
            Check.NotNull(factory, nameof(factory));

            try
            {
                container = factory.Open(name, readOnly);
                return true;
            }
            catch (Exception exception) when (exception is UnauthorizedAccessException || exception is SecurityException || exception is IOException)
            {
                container = null;
                return false;
            }
        }
    }
}
