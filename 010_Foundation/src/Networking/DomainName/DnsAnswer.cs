/*
 * One answer record: the name it answers and its IP address, both required non-null.
 */
using System.Net;
using Foundation.Annotations;

namespace Foundation.Networking.DomainName
{
    public sealed class DnsAnswer
    {
        public DnsAnswer([NotNull] string domain, [NotNull] IPAddress address)
        {
            Check.NotNull(domain, nameof(domain));
            Check.NotNull(address, nameof(address));

            Domain = domain;
            Address = address;
        }

        public string Domain { get; }

        public IPAddress Address { get; }
    }
}
