/*
 * Data contract body for an install request, serialized as "kochava_app_id", a fixed "action" and
 * a "data" payload built from the product instance.
 */
namespace Vpn.Client.Services.Tracking.Kochava
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    using Foundation.Annotations;
    using Foundation.Sdk;

    [Obfuscation(Exclude = true)]
    [DataContract]
    internal sealed class KochavaRequest
    {
        public KochavaRequest(IProductInstance productInstance, String kochavaAppId)
        {
            Check.NotNull(productInstance, nameof(productInstance));
            // Both guards run before any member is set, so a bad argument leaves no partly built
            // request.
            Check.NotEmpty(kochavaAppId, nameof(kochavaAppId));

            KochavaAppId = kochavaAppId;
            Data = new KochavaRequestData(productInstance);
        }

        [DataMember(Name = "kochava_app_id")]
        public String KochavaAppId { get; }

        /// <summary>
        /// Computed on every read and has no setter, so every request reports "install".
        /// </summary>
        [DataMember(Name = "action")]
        public String Action => "install";

        [DataMember(Name = "data")]
        public KochavaRequestData Data { get; set; }
    }
}
