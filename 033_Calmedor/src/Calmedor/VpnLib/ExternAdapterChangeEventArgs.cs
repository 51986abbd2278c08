/*
 * Event data for an external adapter change: the new network details plus a flag that handlers set
 * once they have dealt with it.
 */
using Calmedor.ComLib;
using System;

namespace Calmedor.VpnLib
{
	public class ExternAdapterChangeEventArgs : EventArgs
	{
		public bool Handled { get; set; }

		public NetworkChangeInfo NetworkChangeInfo { get; } = new NetworkChangeInfo();
	}
}
