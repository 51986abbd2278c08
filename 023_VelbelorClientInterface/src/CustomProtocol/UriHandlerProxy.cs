/*
 * Client side of the named-pipe URI channel. It forwards a URI to the process hosting the handler,
 * and logs the error instead of throwing when the call fails.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using NLog;

namespace Velbelor.Client.Interface.CustomProtocol
{
    internal sealed class UriHandlerProxy : ClientBase<IUriHandler>, IUriHandler
    {
        #region Constants and Fields

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors

        /// <summary>
        /// Uses a default NetNamedPipeBinding, the same binding type that the host endpoint is
        /// created with.
        /// </summary>
        public UriHandlerProxy(EndpointAddress address)
            : base(new NetNamedPipeBinding(), address)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Opens the channel, waiting at most <paramref name="timeout"/>.
        /// </summary>
        public void Open(TimeSpan timeout)
        {
            ((ICommunicationObject)this).Open(timeout);
        }

        public void HandleUri(Uri uri)
        {
            // Failures are logged with the URI and swallowed, so the caller gets no sign that the
            // other process never received it.
            try
            {
                Channel.HandleUri(uri);
            }
            catch (Exception ex)
            {
                Log.Error(ex, CultureInfo.InvariantCulture, Resources.Exception_NotThrown, uri);
            }
        }

        #endregion
    }
}
