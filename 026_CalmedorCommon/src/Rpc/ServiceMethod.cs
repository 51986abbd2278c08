using System;
using System.Linq;
using System.ServiceModel;

namespace Calmedor.Common.Rpc
{
    public abstract class ServiceMethod
    {
        /// <summary>
        /// Every failure leaves as ServiceFaultException; logToSentry is false only for
        /// CommunicationException and TimeoutException, which the scheduler treats as communication
        /// errors rather than disabling the job.
        /// </summary>
        public static void Run(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Catch order matters: the generic FaultException clause must follow
            // FaultException<ExceptionDetail>, and both precede the CommunicationException filter
            // because FaultException derives from it.
            try
            {
                action();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                // we need to preserve original exceptions
                var originalException = e.Message;
                // ExceptionDetail.ToString includes the server-side type, message and stack trace.
                var originalStackTrace = e.Detail.ToString();

                // The detail text travels as the inner exception's message so the remote stack
                // trace survives the rethrow.
                throw new ServiceFaultException(originalException, new Exception(originalStackTrace), logToSentry: true);
            }
            catch (FaultException fe)
            {
                throw new ServiceFaultException(fe.Message, null, logToSentry: true);
            }
            catch (Exception e) when (
                e is CommunicationException ||
                e is TimeoutException)
            {
                // handle these exceptions explicetely to make 
                // taskscheduler treat then like communication error and 
                // not NotSupported, which will disable the job
                throw new ServiceFaultException(e.Message, e, logToSentry: false);
            }
            catch (Exception e)
            {
                // we mark this exceptions as unsupported to take in consideration,
                // when we see these exceptions in plugin, we should disable
                // the job to prevent it from running on this host in future
                throw new ServiceFaultException(e.Message, e, logToSentry: true);
            }
        }
    }
}
