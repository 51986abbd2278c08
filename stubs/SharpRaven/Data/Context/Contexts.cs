// Stand-in for SharpRaven's event contexts: the device part that callers fill in.
using Newtonsoft.Json;

namespace SharpRaven.Data.Context
{
    public class Contexts
    {
        [JsonProperty("device")] public Device Device { get; set; } = new Device();
    }

    public class Device
    {
        [JsonProperty("arch")] public string Architecture { get; set; }
    }
}
