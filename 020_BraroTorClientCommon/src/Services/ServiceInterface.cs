using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using BraroTor.Common;
using Calmedor.Common.Rpc;
using ComLib;

namespace BraroTor.Client.Common.Services
{
    /// <summary>
    /// The client's connection to the VPN service: one channel per service contract, at the
    /// addresses and with the binding the service hosts them (ServiceBasePath/Connection, ...).
    /// Until InitServiceConnection has run only Configuration is usable, and it connects on its
    /// first call.
    /// </summary>
    public class ServiceInterface
    {
        private static readonly object _instanceLock = new object();
        private static ServiceInterface _instance;

        public static ServiceInterface Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance ?? (_instance = new ServiceInterface());
                }
            }
            internal set
            {
                lock (_instanceLock)
                {
                    _instance = value;
                }
            }
        }

        /// <summary>
        /// Raised each time a new configuration channel is made; the service may have restarted and
        /// lost what the client had set.
        /// </summary>
        public event EventHandler ConfigurationRenewed;

        public Configuration Configuration { get; private set; }

        /// <summary>
        /// Stays the same object for the client's life, so its events keep their handlers when the
        /// connection is made again.
        /// </summary>
        public Connection Connection { get; private set; }

        public INetwork Network { get; private set; }

        public ILog Log { get; private set; }

        public IPhonebook Phonebook { get; private set; }

        protected ServiceInterface()
        {
            Configuration = new Configuration(null);
            Connection = new Connection();
        }

        /// <summary>
        /// Connects to all five services; throws when the service does not answer.
        /// </summary>
        public void InitServiceConnection()
        {
            InitConfiguration();
            Connection.Proxy = Open(new DuplexChannelFactory<IConnection>(new InstanceContext(Connection), GetBinding(), GetAddress(typeof(IConnection))));
            Network = Open(new ChannelFactory<INetwork>(GetBinding(), GetAddress(typeof(INetwork))));
            Log = Open(new DuplexChannelFactory<ILog>(new InstanceContext(new LogCallback()), GetBinding(), GetAddress(typeof(ILog))));
            Phonebook = Open(new ChannelFactory<IPhonebook>(GetBinding(), GetAddress(typeof(IPhonebook))));
        }

        public void InitConfiguration()
        {
            Configuration = new Configuration(Open(new ChannelFactory<IConfiguration>(GetBinding(), GetAddress(typeof(IConfiguration)))));
            var handler = ConfigurationRenewed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual Binding GetBinding()
        {
            return ServiceInterfacesManager.GetServicesBinding();
        }

        protected virtual EndpointAddress GetAddress(Type contract)
        {
            return new EndpointAddress(CommonNinjectBindings.ProviderServiceInfo.ServiceBasePath + "/" +
                                       CommonNinjectBindings.GetServiceAddress(contract));
        }

        private static T Open<T>(ChannelFactory<T> factory)
        {
            var channel = factory.CreateChannel();
            ((ICommunicationObject)channel).Open();
            return channel;
        }
    }
}
