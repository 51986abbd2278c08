using ComLib;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Cryptography;
using System.Diagnostics;

namespace BraroTor.Client.Common.Services {
    /// <summary>
    /// Configuration service interface.  Can be 1 of the 3 implementations
    /// Local -- In process, does not interact with VPN Service
    /// Service -- Out of process, interacts with VPN Service
    /// Hybrid -- In + Out process.  It implements normal behavior first, then executes
    /// service configuration impl.
    /// 
    /// NOTE: All exceptions thrown across the border must be part of the specified interface,
    /// not the actual implementation.  For example, I could have a different custom type of exception
    /// used by my local service implementation ( LocalService.ConfigurationSettingException )
    /// This type of exception cannot really be relayed to anyone over the wcf service.  So, I wrap exceptions of
    /// implementations and document those exceptions in the interface specification.
    /// </summary>
    public class Configuration : IConfiguration {

        /// <summary>
        /// Delegated implementation.
        /// NOTE: All exceptions thrown across the border must be part of the specified interface,
        /// not the actual implementation.
        /// </summary>
        private IConfiguration _proxy;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proxy"></param>
        internal Configuration(IConfiguration proxy) {
            // A null proxy is accepted here; SafeExecute connects on the first call.
            _proxy = proxy;
        }

        public void SetAppDataFolder(string path) {
            SafeExecute(() => _proxy.SetAppDataFolder(path) );
        }

        public void BindVPN(bool block) {
            SafeExecute(() => _proxy.BindVPN(block) );
        }

        public void KillSwitch(bool block) {
            SafeExecute(() => _proxy.KillSwitch(block) );
        }

        public void AvoidDNSLeak(bool avoid) {
            SafeExecute(() => _proxy.AvoidDNSLeak(avoid) );
        }

        public void MonitorTraffic(bool monitor) {
            SafeExecute(() => _proxy.MonitorTraffic(monitor) );
        }

        public VPNProtocol[] GetSupportedProtocols() {
            VPNProtocol[] output = null;
            // The lambda assigns the captured local. Because SafeExecute rethrows on every
            // failure, a returned value always comes from the proxy call.
            SafeExecute(()=> output = _proxy.GetSupportedProtocols() );
            return output;
        }

        public string GetVersion() {
            string output = null;
            SafeExecute(()=> output = _proxy.GetVersion() );
            return output;
        }

        public void SetMonitorOffset(TrafficInfo info) {
            SafeExecute(() => _proxy.SetMonitorOffset(info) );
        }

        public void SetTrafficMonitorEventInterval(int seconds) {
            SafeExecute(() => _proxy.SetTrafficMonitorEventInterval(seconds));
        }

        public void ReconnectIfConnectionDrops(bool reconnectIfConnectionDrops) {
            SafeExecute(()=> _proxy.ReconnectIfConnectionDrops(reconnectIfConnectionDrops));
        }

        /// <summary>
        /// A null MTU is forwarded unchanged. Its meaning is left to the proxy.
        /// </summary>
        public void VPNAdapaterMTU(int? mtu) {
            SafeExecute(()=> _proxy.VPNAdapaterMTU(mtu));
        }

        public void ExecuteFromAppData(string filename, string arguments) {
            SafeExecute(() => _proxy.ExecuteFromAppData(filename, arguments));
        }

        /// <summary>
        /// Wrapper method for all these service calls to wrap the exception.
        /// </summary>
        /// <param name="action"></param>
        private void SafeExecute(Action action) {
            Debug.Assert(action != null);
            try {
                // With no proxy, the shared configuration is initialised first and its proxy taken
                // over, since the action reads this instance's proxy.
                if(_proxy == null) {
                    ServiceInterface.Instance.InitConfiguration();
                    _proxy = ServiceInterface.Instance.Configuration._proxy;
                }
                action();
            }
            catch(FaultException<ArgumentFault> fex) {
                // Rebuild the argument fault as a plain ArgumentException, carrying the fault
                // detail's ParamName, so callers never see WCF fault types.
                throw new ArgumentException(fex.Message, fex.Detail.ParamName );
            }
            catch(FaultException fex) {
                // Other service faults surface only as a plain Exception with the fault message.
                throw new Exception(fex.Message);
            }
            catch(Exception ex) {
                // Any remaining failure, including one from InitConfiguration, is rethrown as a
                // plain Exception that keeps only the message.
                throw new Exception(ex.Message);
            }
        }
    }
}
