/*
 * Exception carrying a message, an inner cause and a flag, true by default, for whether Sentry
 * reporting is wanted.
 */
using System;

namespace Calmedor.Common.Rpc
{
	[Serializable]
	public class ServiceFaultException : Exception
	{
		private readonly bool logToSentry;

		public ServiceFaultException (string message, Exception innerException, bool logToSentry = true) : base (message, innerException)
		{
			this.logToSentry = logToSentry;
		}

		public bool LogToSentry => logToSentry;
	}
}
