/*
 * WCF service contract of request-reply calls that read the machine id and push settings to the
 * service: the app data folder, traffic monitor parameters, the sleep policy while RasMan is
 * active, and service settings.
 */
namespace Calmedor.ComLib;

using System.Net.Sockets;
using System.ServiceModel;

[ServiceContract]
public interface IConfiguration
{
    [OperationContract]
    string GetMachineId();

    [OperationContract]
    void SetAppDataFolder(string path);

    [OperationContract]
    void SetTrafficMonitorParams(TrafficMonitorParams trafficMonitorParams);

    [OperationContract]
    void SetAllowSleepWhenRasManActive(bool allow);

    [OperationContract]
    void SetServiceSettings(ServiceSettings config);
}
