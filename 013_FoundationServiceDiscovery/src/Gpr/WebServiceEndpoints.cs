/*
 * Pairs a direct endpoint list with a bypass list, read from the "direct" and "antiblk" keys,
 * either of which may be absent from the payload. ToString renders both lists through the Format
 * extension.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Foundation.Extensions;

#endregion

namespace Foundation.ServiceDiscovery.Gpr
{
    [DataContract]
    public sealed class WebServiceEndpoints
    {
        public WebServiceEndpoints()
        {
        }

        public WebServiceEndpoints(ICollection<Uri> direct, ICollection<Uri> bypass)
        {
            Direct = direct;
            Bypass = bypass;
        }

        [DataMember(Name = "direct", IsRequired = false)]
        public ICollection<Uri> Direct { get; internal set; }

        [DataMember(Name = "antiblk", IsRequired = false)]
        public ICollection<Uri> Bypass { get; internal set; }

        public override string ToString()
        {
            // Doubled braces escape literal braces, giving text like "{ Direct = ..., Bypass = ...
            // }".
            return string.Format(CultureInfo.InvariantCulture, "{{ Direct = {0}, Bypass = {1} }}",
                Direct.Format(),
                Bypass.Format());
        }
    }
}
