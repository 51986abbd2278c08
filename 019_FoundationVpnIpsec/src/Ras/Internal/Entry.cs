/*
 * Immutable description of one phone-book entry: its id, profile name and phone-book path, with
 * name and path passed through Check.NotEmpty.
 */
using System;
using Foundation.Annotations;

namespace Foundation.Vpn.Ipsec.Ras.Internal;

internal sealed class Entry : IEntry
{
    public Entry(Guid id, string profileName, string phoneBookPath)
    {
        Check.NotEmpty(profileName, nameof(profileName));
        Check.NotEmpty(phoneBookPath, nameof(phoneBookPath));

        Id = id;
        ProfileName = profileName;
        PhoneBookPath = phoneBookPath;
    }

    public Guid Id { get; }

    public string ProfileName { get; }

    public string PhoneBookPath { get; }
}
