// Stand-in for SharpRaven's RavenClient and Dsn: holds the DSN and sends packets through a Requester.
using System;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        public RavenClient(string dsn)
        {
            CurrentDsn = new Dsn(dsn);
        }

        public Dsn CurrentDsn { get; }

        /// <summary>
        /// Stamped on each packet that has none when it is sent.
        /// </summary>
        public string Release { get; set; }

        /// <summary>
        /// May replace or change the requester just before it sends.
        /// </summary>
        public Func<Requester, Requester> BeforeSend { get; set; }

        /// <summary>
        /// Sends the packet and returns its event id from the server.
        /// </summary>
        protected virtual string Send(JsonPacket packet)
        {
            var requester = new Requester(packet, this);
            if (BeforeSend != null)
                requester = BeforeSend(requester);
            return requester.Request();
        }
    }

    /// <summary>
    /// A DSN of the form scheme://publicKey[:secretKey]@host[:port][/path]/projectId.
    /// </summary>
    public class Dsn
    {
        public Dsn(string dsn)
        {
            if (string.IsNullOrEmpty(dsn))
                throw new ArgumentNullException(nameof(dsn));

            var uri = new Uri(dsn);
            var keys = uri.UserInfo.Split(':');
            PublicKey = keys[0];
            PrivateKey = keys.Length > 1 ? keys[1] : null;

            var path = uri.AbsolutePath.TrimEnd('/');
            var slash = path.LastIndexOf('/');
            ProjectID = path.Substring(slash + 1);
            SentryUri = new Uri(uri.GetLeftPart(UriPartial.Authority) + path.Substring(0, slash) + "/api/" + ProjectID + "/store/");
        }

        public string ProjectID { get; }

        public string PublicKey { get; }

        public string PrivateKey { get; }

        /// <summary>
        /// The store endpoint that packets are posted to.
        /// </summary>
        public Uri SentryUri { get; }
    }
}
