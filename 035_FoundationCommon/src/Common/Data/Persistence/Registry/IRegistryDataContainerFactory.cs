namespace Foundation.Common.Data.Persistence.Registry
{
    public interface IRegistryDataContainerFactory
    {
        /// <summary>
        /// Opens the key named "HIVE:path" (HKCU, HKLM, HKCR, HKU, HKCC with an optional 32 or 64 view
        /// suffix, e.g. "HKLM32:Software\Product") or "HKEY_LOCAL_MACHINE\path". A read-only container
        /// of a missing key reads nothing; a writable one creates the key.
        /// </summary>
        IRegistryDataContainer Open(string name, bool readOnly = false);
    }
}
