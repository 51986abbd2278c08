/*
 * WCF contract for service-wide settings: the app data folder, blocking and monitoring switches,
 * traffic-monitor tuning, reconnect behaviour and adapter MTU, plus version and supported-protocol
 * queries.
 */
using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace ComLib
{
    [ServiceContract]
    public interface IConfiguration
    {
        /// <summary>
        /// Only this and SetMonitorOffset declare ArgumentFault; failures in the other operations
        /// reach clients as untyped faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ArgumentFault))]
        void SetAppDataFolder(String path);

        [OperationContract]
        void BindVPN(bool block);

        [OperationContract]
        void KillSwitch(bool block);

        [OperationContract]
        void AvoidDNSLeak(bool avoid);

        [OperationContract]
        void MonitorTraffic(bool monitor);

        [OperationContract]
        VPNProtocol[] GetSupportedProtocols();

        [OperationContract]
        String GetVersion();

        [OperationContract]
        [FaultContract(typeof(ArgumentFault))]
        void SetMonitorOffset(TrafficInfo info);

        [OperationContract]
        void SetTrafficMonitorEventInterval(int seconds);

        [OperationContract]
        void ReconnectIfConnectionDrops(bool reconnectIfConnectionDrops);

        /// <summary>
        /// The parameter is a nullable int, so callers may pass null instead of a size.
        /// </summary>
        [OperationContract]
        void VPNAdapaterMTU(int? mtu);

        [OperationContract]
        void ExecuteFromAppData(String filename, String arguments);
    }
}
