using System;
using System.Threading;

namespace Velbelor.Client.Interface.CustomProtocol
{
    /// <summary>
    /// Routes a protocol link either to this process or to an already running instance over the
    /// named pipe.
    /// </summary>
    public static class CustomUriProcessor
    {
        #region Constants and Fields

        private static readonly Uri DefaultUri = new Uri("velbelor://Activate");

        private static Timer _timer;

        #endregion

        #region Public methods

        public static void Process(Uri uri)
        {
            // A successful registration means this is the first instance; a failed one means
            // another instance already owns the pipe endpoint.
            if (UriHandler.Register())
            {
                if (uri != null)
                    WaitAndPickupUri(uri); //this case when application is not currently running and arguments are arrived to the right protocol handler app and this app is started
            }
            else
            {
                IUriHandler uriHandler = UriHandler.GetHandler();
                if (uriHandler != null)
                {
                    // A second launch without a link asks the running instance to activate its
                    // window, then exits so only one instance stays running.
                    uriHandler.HandleUri(uri ?? DefaultUri);
                    Environment.Exit(0);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Polls once per second until some UriArrived subscriber exists, so a link given at
        /// startup is not lost before the UI attaches.
        /// </summary>
        private static void WaitAndPickupUri(Uri uri)
        {
            _timer = new Timer(OnTimerCallback, uri, 1000, 1000);
        }

        private static void OnTimerCallback(object state)
        {
            Uri uri = (Uri)state;
            if (!UriHandler.HasUriHandlerAttached)
                return;

            // The timer is stopped before handling, so the link is delivered only once.
            StopTimer();
            UriHandler uriHandler = new UriHandler();
            uriHandler.HandleUri(uri);
        }

        private static void StopTimer()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        #endregion
    }
}
