using JetBrains.Annotations;

namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// Facility for managing entries in the catalog.
    /// </summary>
    internal interface IEntryCatalog
    {
        /// <summary>
        /// Add an entry to the RAS phonebook.
        /// </summary>
        /// <param name="profileName">Profile name to associate with the entry.</param>
        /// <param name="deviceName">The device name to use for the entry.</param>
        /// <param name="serverAddress">The address of the server.</param>
        /// <returns>Added entry.</returns>
        [NotNull]
        IEntry AddVpnEntry([NotNull] string profileName, [NotNull] string deviceName, [NotNull] string serverAddress);

        /// <summary>
        /// Try to get an entry with the specified profile name.
        /// </summary>
        /// <param name="profileName">Profile name to search for.</param>
        /// <param name="entry">When the method returns <see langword="true"/>, will contain the entry; otherwise <see langword="null"/>.</param>
        /// <returns><see langword="true"/> if the entry is found; otherwise <see langword="false"/>.</returns>
        bool TryGetEntry([NotNull] string profileName, [CanBeNull] out IEntry entry);

        /// <summary>
        /// Remove an entry with the specified profile name.
        /// </summary>
        /// <param name="profileName">Profile name to remove.</param>
        void RemoveEntry(string profileName);
    }
}
