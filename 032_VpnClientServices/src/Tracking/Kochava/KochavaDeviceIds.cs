/*
 * Data contract holding one device identifier, serialized under "custom".
 */
namespace Vpn.Client.Services.Tracking.Kochava
{
    using System.Runtime.Serialization;

    [DataContract]
    internal sealed class KochavaDeviceIds
    {
        [DataMember(Name = "custom")]
        public string Custom { get; set; }
    }
}
