/*
 * WCF service contract exposing one operation that receives a Uri to handle.
 */
using System;
using System.ServiceModel;

namespace Velbelor.Client.Interface.CustomProtocol
{
	[ServiceContract]
	public interface IUriHandler
	{
		[OperationContract]
		void HandleUri(Uri uri);
	}
}
