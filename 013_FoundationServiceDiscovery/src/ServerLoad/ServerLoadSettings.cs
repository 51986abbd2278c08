/*
 * Holds the server load endpoint as one required URL, plus a built-in fallback instance.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.ServerLoad
{
    [PublicAPI]
    [DataContract(Name = "server_load", Namespace = "urn:sd")]
    public sealed class ServerLoadSettings
    {
        public static readonly ServerLoadSettings Default = new ServerLoadSettings
        {
            Url = new Uri("http://100.64.200.1/api/load/")
        };

        /// <summary>
        /// Private setter: only the serializer and the Default initializer in this class assign it.
        /// </summary>
        [DataMember(Name = "url", IsRequired = true)]
        public Uri Url { get; private set; }
    }
}
