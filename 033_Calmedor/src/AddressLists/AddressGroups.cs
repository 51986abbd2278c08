/*
 * Keeps four IP address lists and picks from them in pairs: the preferred set comes from the first
 * or second list, and the alternate set from the third or fourth. A pair uses its second list only
 * when its first list is empty and the second has entries. The lists are created once and returned
 * by reference, so callers fill them through the getters.
 */
using System.Collections.Generic;
using System.Net;
using Calmedor.Common;

namespace AddressLists;

internal class AddressGroups
{
    private readonly List<IPAddress> firstAddresses;

    private readonly List<IPAddress> secondAddresses;

    private readonly List<IPAddress> thirdAddresses;

    private readonly List<IPAddress> fourthAddresses;

    public AddressGroups()
    {
        this.firstAddresses = new List<IPAddress>();
        this.secondAddresses = new List<IPAddress>();
        this.fourthAddresses = new List<IPAddress>();
        this.thirdAddresses = new List<IPAddress>();
    }

    public List<IPAddress> GetPreferredAddresses()
    {
        if (!this.HasSecondAddresses())
        {
            return this.GetFirstAddresses();
        }
        return this.GetSecondAddresses();
    }

    public List<IPAddress> GetAlternateAddresses()
    {
        if (!this.HasFourthAddresses())
        {
            return this.GetThirdAddresses();
        }
        return this.GetFourthAddresses();
    }

    public List<IPAddress> GetFirstAddresses()
    {
        return this.firstAddresses;
    }

    public List<IPAddress> GetSecondAddresses()
    {
        return this.secondAddresses;
    }

    public List<IPAddress> GetThirdAddresses()
    {
        return this.thirdAddresses;
    }

    public List<IPAddress> GetFourthAddresses()
    {
        return this.fourthAddresses;
    }

    public bool HasSecondAddresses()
    {
        // This is true only when the second list is non-empty and the first is empty, which gives
        // the first list priority.
        return this.secondAddresses.Count > 0 && this.firstAddresses.Count == 0;
    }

    public bool HasFourthAddresses()
    {
        return this.thirdAddresses.Count == 0 && this.fourthAddresses.Count > 0;
    }

    /// <summary>
    /// Prints the second-list and fourth-list flags, each followed by the list that was chosen for
    /// its pair, with the entries joined through StringJoin.
    /// </summary>
    public override string ToString()
    {
        return string.Format(
            "{0} isUsingIpv4VpnDns=[{1}] isUsingIpv6VpnDns=[{2}] ipv6OnlyVpnDns=[{3}]",
            this.HasSecondAddresses(),
            this.GetPreferredAddresses().StringJoin(),
            this.HasFourthAddresses(),
            this.GetAlternateAddresses().StringJoin());
    }
}
