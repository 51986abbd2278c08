/*
 * WCF contract for flushing the ARP cache and reading a MAC address.
 */
namespace Calmedor.ComLib;

using System.ServiceModel;

[ServiceContract]
public interface INetwork
{
    [OperationContract]
    void FlushArpCache();

    [OperationContract]
    string GetMacAddress();
}
