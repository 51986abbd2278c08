/*
 * Parsed DNS response: the host-address question names and their address answers. Empty, with both
 * lists empty, is one shared instance returned when a packet has nothing usable.
 */
using System.Collections.Generic;
using Foundation.Annotations;

namespace Foundation.Networking.DomainName
{
    public sealed class DnsResponse
    {
        public DnsResponse([NotNull] IReadOnlyList<string> questions, [NotNull] IReadOnlyList<DnsAnswer> answers)
        {
            Check.NotNull(questions, nameof(questions));
            Check.NotNull(answers, nameof(answers));

            Answers = answers;
            Questions = questions;
        }

        public IReadOnlyList<string> Questions { get; }

        public IReadOnlyList<DnsAnswer> Answers { get; }

        public static readonly DnsResponse Empty = new DnsResponse(new string[0], new DnsAnswer[0]);
    }
}
