/*
 * Data contract for a tracking request body, with JSON keys "app_version" and "device_ids". It is
 * filled from the product instance's version and device hash.
 */
using System.Runtime.Serialization;
using Foundation.Sdk;

namespace Vpn.Client.Services.Tracking.Kochava
{
  [DataContract]
  [System.Reflection.Obfuscation(Exclude = true)]
  internal sealed class KochavaRequestData
  {
    public KochavaRequestData(IProductInstance productInstance)
    {
      AppVersion = productInstance.Version.ToString();
      // The device hash value goes into the Custom identifier slot.
      DeviceIds = new KochavaDeviceIds { Custom = productInstance.DeviceHash.Value };
    }

    [DataMember(Name = "app_version")]
    public string AppVersion { get; set; }

    [DataMember(Name = "device_ids")]
    public KochavaDeviceIds DeviceIds { get; set; }
  }
}
