using System.ServiceModel;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Rpc;
using Vpn.Common.Rpc.Faults;

namespace Vpn.Common.Rpc
{
    /// <summary>
    /// The service contract of the VPN service. The client proxy hands each call of
    /// Vpn.Client.Rpc.IServiceManagement to the operation of the same name here; the service answers
    /// through <see cref="IServiceManagementCallback"/>.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IServiceManagementCallback))]
    public interface IServiceManagementChannel : IChannel
    {
        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        ConnectionState GetConnectionState();

        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        [FaultContract(typeof(VpnConnectionFault))]
        Task ConnectAsync(string locationCode, string reason);

        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        Task DisconnectAsync(string reason);

        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        bool IsFeatureEnabled(FeatureKey featureKey);

        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        string[] GetVpnProtocolOptions();

        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        void UpdateUserSettings(UserSettingsData settings);

        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        UserTrafficStatistics[] GetTrafficStatistics();

        [OperationContract]
        [FaultContract(typeof(GenericOperationFault))]
        Task<BandwidthStatus> QueryBandwidthFor24HoursAsync();
    }

    /// <summary>
    /// What the service tells the client on its own. One-way, so a slow client never holds the service up.
    /// </summary>
    public interface IServiceManagementCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnConnectionStateChanged(ConnectionState state);

        [OperationContract(IsOneWay = true)]
        void OnBandwidthStatusChanged(BandwidthStatus status);

        [OperationContract(IsOneWay = true)]
        void OnBandwidthNotification(BandwidthNotificationData notification);

        [OperationContract(IsOneWay = true)]
        void OnFeatureChanged(FeatureKey feature, bool isEnabled);

        [OperationContract(IsOneWay = true)]
        void OnUserTrafficChanged(UserTrafficStatistics[] statistics);
    }
}
