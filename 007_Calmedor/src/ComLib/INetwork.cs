/*
 * WCF contract to enable or disable networking, test internet connectivity, and route one IP
 * address through a blocked network.
 */
using System;
using System.ServiceModel;

namespace ComLib {
    [ServiceContract]
    public interface INetwork {

        [OperationContract]
        void EnableNetwork();

        [OperationContract]
        Boolean HasInternetConnection();

        [OperationContract]
        void DisableNetwork();

        [OperationContract]
        void RouteIpTroughBlockedNetwork(String ipAddress);
    }
}
