using SharpRaven;

namespace Calmedor.Common.Sentry
{
    public partial class SentryLogger
    {
        private partial class SentryRavenClient : RavenClient
        {
            public SentryRavenClient(string dsn) : base(dsn)
            {
            }
        }
    }
}
