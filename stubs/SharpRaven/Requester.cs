// Stand-in for SharpRaven's Requester: posts one packet as JSON to the DSN's store endpoint.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpRaven.Data;

namespace SharpRaven
{
    public class Requester
    {
        private readonly RavenClient client;

        public Requester(JsonPacket packet, RavenClient client)
        {
            Packet = packet ?? throw new ArgumentNullException(nameof(packet));
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            if (Packet.Release == null)
                Packet.Release = client.Release;
        }

        public JsonPacket Packet { get; }

        /// <summary>
        /// Returns the event id the server answers with. An HTTP error status throws WebException
        /// (ProtocolError) with the response attached.
        /// </summary>
        public string Request()
        {
            var dsn = client.CurrentDsn;
            var request = (HttpWebRequest)WebRequest.Create(dsn.SentryUri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["X-Sentry-Auth"] = "Sentry sentry_version=7, sentry_client=SharpRaven, sentry_timestamp="
                + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ", sentry_key=" + dsn.PublicKey
                + (dsn.PrivateKey == null ? "" : ", sentry_secret=" + dsn.PrivateKey);

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Packet));
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (string)JObject.Parse(reader.ReadToEnd())["id"];
        }
    }
}
