/*
 * Logs a server exception, with a Sentry report when the flag is true and a plain error entry
 * otherwise, then returns a FaultException carrying only its message.
 */
using System;
using System.ServiceModel;
using Calmedor.Common.Logging;

namespace Calmedor.Common.Rpc
{
	public abstract class ExceptionHelper
	{
		public static Exception LogErrorAndRaiseFault (ILogger logger, string text, Exception ex, bool log = true)
		{
			if (log) {
				logger.ErrorWithSentry ("Server exception: " + text, ex);
				return new FaultException (ex.Message);
			}

			logger.Error ("Server exception: " + text, ex);
			return new FaultException (ex.Message);
		}
	}
}
