/*
 * Describes the "sd_report" tracking event for one service discovery request: reason, duration in
 * milliseconds, server address, port and domain, an error text with a numeric category, and
 * free-form notes.
 */
#region

using System.Net;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Coding;
using Foundation.Common.Data.Declarative;
using Foundation.Tracking;
using Foundation.Tracking.Declarative;

#endregion

namespace Foundation.ServiceDiscovery.Internal.Providers.Web
{
    [EventMetadata("sd_report")]
    public interface IServiceDiscoveryReport : IMetaEvent<IServiceDiscoveryReport>
    {
        string Reason { get; set; }

        [PropertyMetadata("duration_ms")]
        [ToUnixTime(Kind = UnixTimeKind.Milliseconds)]
        TimeDuration Duration { get; set; }

        [ToString]
        IPAddress ServerIP { get; set; }

        Integer ServerPort { get; set; }

        string ServerDomain { get; set; }

        /// <summary>
        /// On the wire, ErrorCode is sent as "error" and ErrorCategory as "error_code".
        /// </summary>
        [PropertyMetadata("error")]
        string ErrorCode { get; set; }

        [PropertyMetadata("error_code")]
        int ErrorCategory { get; set; }

        DynamicBag Notes { get; set; }
    }
}
