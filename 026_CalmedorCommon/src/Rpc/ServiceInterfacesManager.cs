/*
 * Hosts WCF services over named pipes, one ServiceHost per descriptor from GetServices, all on one
 * shared binding. CreateHosts must run before StartHosts, which opens every host. StopHosts closes
 * the open hosts, and Dispose calls it. A host that faults is swapped for a fresh host with the
 * same descriptor, which is opened only while the manager is started.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Calmedor.Common.Rpc
{
	public abstract class ServiceInterfacesManager : IDisposable
	{
		private readonly Uri baseUri;
		private readonly List<Tuple<ServiceHost, ServiceDesc>> hosts;
		private readonly object hostsLockObj;
		private bool isOpened;


		protected abstract IEnumerable<ServiceDesc> GetServices ();


		/// <summary>
		/// The binding every host of this manager uses.
		/// </summary>
		protected virtual Binding GetBinding () => GetServicesBinding ();


		public static Binding GetServicesBinding ()
		{
			// The MaxValue receive timeout keeps idle sessions from timing out, and a reliable
			// session element is added on top of the pipe transport.
			var binding = new CustomBinding (new NetNamedPipeBinding {ReceiveTimeout = TimeSpan.MaxValue});
			var reliable = new ReliableSessionBindingElement ();
			// The session element sits above encoding and transport, below transaction flow.
			binding.Elements.Insert (binding.Elements.Find<TransactionFlowBindingElement> () == null ? 0 : 1, reliable);

			return binding;
		}


		protected ServiceInterfacesManager (string baseAddress)
		{
			if (baseAddress == null)
				throw new ArgumentNullException (nameof (baseAddress));

			baseUri = new Uri (baseAddress);
			hosts = new List<Tuple<ServiceHost, ServiceDesc>> ();
			hostsLockObj = new object ();
		}


		public void CreateHosts ()
		{
			var binding = GetBinding ();

			// Finds the faulted host by reference, removes it and builds a replacement for its
			// descriptor, opening it only if StartHosts ran more recently than StopHosts.
			void Faulted (object sender, EventArgs e)
			{
				lock (hostsLockObj) {
					var faultedHost = hosts.Find (host => ReferenceEquals (host.Item1, (ServiceHost) sender));
					hosts.Remove (faultedHost);
					var newHost = GetServiceHost (faultedHost.Item2);

					if (isOpened)
						newHost.Open ();
				}
			}

			ServiceHost GetServiceHost (ServiceDesc desc)
			{
				var newHost = new ServiceHost (desc.ServiceType, baseUri);

				newHost.AddServiceEndpoint (desc.Contract, binding, desc.Address);
				newHost.Faulted += Faulted;

				hosts.Add (new Tuple<ServiceHost, ServiceDesc> (newHost, desc));

				return newHost;
			}

			foreach (var service in GetServices ())
				GetServiceHost (service);
		}


		public void StartHosts ()
		{
			isOpened = true;

			lock (hostsLockObj) {
				foreach (var host in hosts)
					host.Item1.Open ();
			}
		}


		public void StopHosts ()
		{
			isOpened = false;

			lock (hostsLockObj) {
				foreach (var host in hosts) {
					// Only hosts in the Opened state are closed; faulted or never-opened hosts are
					// left as they are.
					if (host.Item1.State == CommunicationState.Opened)
						host.Item1.Close ();
				}
			}
		}


		public void Dispose ()
		{
			Dispose (true);
		}


		protected virtual void Dispose (bool disposing)
		{
			if (disposing)
				StopHosts ();
		}
	}
}
