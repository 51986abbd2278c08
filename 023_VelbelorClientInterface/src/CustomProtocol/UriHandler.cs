/*
 * Hosts a WCF named-pipe service on the local machine so that one process can receive URIs sent by
 * other launches, and raises a static event for each received URI. Register returns false whenever
 * opening the host throws, for example when the address is already in use. A process whose
 * Register failed can call GetHandler to reach the listening host through a proxy. Single instance
 * mode means one service object handles every call, while the host and the event are static and
 * shared by the process.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using Foundation.Common;
using Foundation.Common.Diagnostics;

namespace Velbelor.Client.Interface.CustomProtocol
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class UriHandler : IUriHandler
    {
        #region Constants and Fields

        private const string BaseAddress = "net.pipe://localhost/";
        private const string EndpointName = "UriHandler";

        private static ServiceHost _serviceHost;

        #endregion

        #region Events

        public static event ValueEventHandler<Uri> UriArrived;

        #endregion

        #region Public properties

        public static bool HasUriHandlerAttached
        {
            // Lets callers wait until someone has subscribed, because HandleUri drops a URI
            // silently when there are no subscribers.
            get { return UriArrived != null; }
        }

        #endregion

        #region Public methods

        // ReSharper disable EmptyGeneralCatchClause
        public static bool Register()
        {
            try
            {
                _serviceHost = new ServiceHost(typeof(UriHandler), new Uri(BaseAddress));
                _serviceHost.AddServiceEndpoint(typeof(IUriHandler), new NetNamedPipeBinding(), EndpointName);
                _serviceHost.Open();
                return true;
            }
            catch
            {
            }
            return false;
        }

        public static void Unregister()
        {
            try
            {
                if (_serviceHost != null)
                    _serviceHost.Close();
                _serviceHost.TryDispose();
            }
            catch
            {
            }
            // ReSharper restore EmptyGeneralCatchClause
        }

        public static IUriHandler GetHandler()
        {
            try
            {
                UriHandlerProxy proxy = new UriHandlerProxy(new EndpointAddress(String.Format(CultureInfo.InvariantCulture, "{0}{1}", BaseAddress, EndpointName)));
                // Any failure to open within 2.5 seconds, or any exception, makes GetHandler
                // return null instead of a proxy.
                proxy.Open(TimeSpan.FromMilliseconds(2500));
                if (proxy.State == CommunicationState.Opened)
                    return proxy;
            }
            catch
            {
            }
            return null;
        }


        public void HandleUri(Uri uri)
        {
            Requires.NotNull(uri, "uri");

            // Copying the delegate first avoids a null call if the last subscriber detaches
            // between the check and the invocation.
            ValueEventHandler<Uri> uriEvent = UriArrived;
            if (uriEvent != null)
                uriEvent(this, new ValueEventArgs<Uri>(uri));
        }

        #endregion
    }
}
