using System;
using JetBrains.Annotations;

namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// Interface for interacting with RAS entries.
    /// </summary>
    internal interface IEntry
    {
        /// <summary>
        /// Gets the unique identifier for this entry.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the profile name associated with this entry.
        /// </summary>
        [CanBeNull]
        string ProfileName { get; }

        /// <summary>
        /// Gets the path to the phonebook that contains this entry. In the event that the entry was saved to the default path, this property will be <see langword="null"/>.
        /// </summary>
        [CanBeNull]
        string PhoneBookPath { get; }
    }
}
