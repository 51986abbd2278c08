/*
 * Describes one hosted service: its implementation type, the contract it exposes and the endpoint
 * address passed to AddServiceEndpoint.
 */
using System;

namespace Calmedor.Common.Rpc
{
	public class ServiceDesc
	{
		private readonly Type serviceType;
		private readonly Type contract;
		private readonly string address;

		public ServiceDesc (Type serviceType, Type contract, string address)
		{
			this.serviceType = serviceType;
			this.contract = contract;
			this.address = address;
		}

		public Type ServiceType => serviceType;

		public Type Contract => contract;

		public string Address => address;
	}
}
