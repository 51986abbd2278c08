// Stand-in for SharpRaven's JsonPacket and JsonPacketFactory: the event as it goes on the wire.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharpRaven.Data.Context;

namespace SharpRaven.Data
{
    public class JsonPacket
    {
        [JsonProperty("event_id")] public string EventID { get; set; }
        [JsonProperty("project")] public string Project { get; set; }
        [JsonProperty("timestamp")] public DateTime TimeStamp { get; set; }
        [JsonProperty("level")] public string Level { get; set; }
        [JsonProperty("release")] public string Release { get; set; }
        [JsonProperty("message")] public SentryMessage Message { get; set; }
        [JsonProperty("exception")] public List<SentryException> Exceptions { get; set; }
        [JsonProperty("extra")] public object Extra { get; set; }
        [JsonProperty("fingerprint")] public List<string> Fingerprint { get; set; }
        [JsonProperty("contexts")] public Contexts Contexts { get; set; } = new Contexts();
    }

    /// <summary>
    /// One exception of the chain, outermost first.
    /// </summary>
    public class SentryException
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("value")] public string Value { get; set; }
        [JsonProperty("stacktrace")] public string Stacktrace { get; set; }
    }

    public class JsonPacketFactory
    {
        public JsonPacket Create(string project, SentryEvent @event)
        {
            var packet = new JsonPacket
            {
                EventID = Guid.NewGuid().ToString("N"),
                Project = project,
                TimeStamp = DateTime.UtcNow,
                Level = @event.Level.ToString().ToLowerInvariant(),
                Message = @event.Message ?? @event.Exception?.Message,
                Extra = @event.Extra,
                Fingerprint = new List<string>(@event.Fingerprint),
                Contexts = @event.Contexts
            };

            if (@event.Exception != null)
            {
                packet.Exceptions = new List<SentryException>();
                for (var e = @event.Exception; e != null; e = e.InnerException)
                    packet.Exceptions.Add(new SentryException { Type = e.GetType().FullName, Value = e.Message, Stacktrace = e.StackTrace });
            }

            return packet;
        }
    }
}
