/*
 * WCF contract for the messaging host: clients query connection status, user and servers, and
 * connect by location id or disconnect.
 */
namespace Calmedor.MessagingHost.Contracts
{
	using System.Collections.Generic;
	using System.ServiceModel;

	[ServiceContract]
	public interface IMessagingHostService
	{
		[OperationContract]
		string GetConnectionStatus();

		[OperationContract]
		User GetUser();

		[OperationContract]
		List<Server> GetServers();

		[OperationContract]
		void Disconnect();

		[OperationContract]
		void Connect(int locationId);
	}
}
