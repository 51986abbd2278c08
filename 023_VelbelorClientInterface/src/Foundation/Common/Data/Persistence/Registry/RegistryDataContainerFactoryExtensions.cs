using System;
using System.IO;
using System.Security;

namespace Foundation.Common.Data.Persistence.Registry
{
    internal static class RegistryDataContainerFactoryExtensions
    {
        /// <summary>
        /// Opens the key like Open; false when it cannot be opened (access denied, I/O).
        /// </summary>
        public static bool TryOpen(this IRegistryDataContainerFactory factory, string name, bool readOnly, out IRegistryDataContainer container)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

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
