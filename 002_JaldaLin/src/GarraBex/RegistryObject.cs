/*
 * Disposable registry wrapper with a value cache, a registry permission and a registry key, read
 * and written through a string indexer whose second argument chooses cache use.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.Permissions;

namespace GarraBex
{
    internal partial class RegistryObject : IDisposable
    {
        private readonly IDictionary<string, object> _cache;
        private readonly RegistryPermission _registryAccess;
        private readonly RegistryKey _registry;

        public object this[string key, bool useCache = true]
        {
            get => null;

            set { }
        }

        public bool CanAccess { get; }
    }
}
