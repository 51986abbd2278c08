using System;
using System.ServiceProcess;

namespace BraroTor.Client.Common.Services
{
	internal static class ServiceControllerExtensions
	{
		/// <summary>
		/// Invalidates the current object (in case the service status has changed) and checks if the current service is running
		/// </summary>
		public static Boolean IsRunning(this ServiceController service)
		{
			try
			{
				// Refresh is needed because Status is cached from the last query and would
				// otherwise report a stale state.
				service.Refresh();
				return service.Status == ServiceControllerStatus.Running;
			}
			catch (Exception)
			{
				// A service that was removed or cannot be queried counts as not running.
				return false;
			}
		}
	}
}
