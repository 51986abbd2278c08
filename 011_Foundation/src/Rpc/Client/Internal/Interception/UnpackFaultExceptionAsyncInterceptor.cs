/*
 * Replaces a caught ServiceFaultException with a more specific exception class when its inner
 * exception is a typed FaultException<T>. The classes come from a map from detail type to
 * exception type, built lazily by reflection on the first fault that needs it. That map is read
 * from the Foundation assembly and from the assembly of the channel factory's concrete type.
 * Faults that cannot be mapped are rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using Foundation.Rpc.Client.Faults;

namespace Foundation.Rpc.Client.Internal.Interception
{
    internal sealed class UnpackFaultExceptionAsyncInterceptor : AsyncInterceptorBase
    {
        private readonly Lazy<Dictionary<Type, Type>> _faultDetailTypeToExceptionTypeMap;

        public UnpackFaultExceptionAsyncInterceptor( IChannelFactory channelFactory )
        {
            CreateFaultDetailTypeToExceptionTypeMap( typeof( FaultExceptionAttribute ).Assembly,
                channelFactory.GetType().Assembly );

            // The map is created on the first Value access, so the reflection scan is done once
            // and shared by all later lookups.
            _faultDetailTypeToExceptionTypeMap = new Lazy<Dictionary<Type, Type>>(
                () => CreateFaultDetailTypeToExceptionTypeMap(
                    typeof( FaultExceptionAttribute ).Assembly,
                    channelFactory.GetType().Assembly ) );
        }

        /// <summary>
        /// Only public types are scanned; each must derive from ServiceFaultException and carry its
        /// own FaultExceptionAttribute, because the attribute is not inherited. Two classes naming
        /// the same detail type make ToDictionary throw an ArgumentException.
        /// </summary>
        private static Dictionary<Type, Type> CreateFaultDetailTypeToExceptionTypeMap(
            params Assembly[] lookupAssemblies )
            => (from type in lookupAssemblies.SelectMany( assembly => assembly.GetExportedTypes() )
                where typeof( ServiceFaultException ).IsAssignableFrom( type )
                let faultException = type.GetCustomAttribute(
                                         typeof( FaultExceptionAttribute ) )
                                     as FaultExceptionAttribute
                where faultException != null
                select new
                       {
                           faultException.DetailType,
                           Type = type
                       })
                .ToDictionary( arg => arg.DetailType, arg => arg.Type );

        /// <summary>
        /// Calls without a result take this path, awaiting the call so that faults raised
        /// asynchronously are caught here too.
        /// </summary>
        protected override async Task InterceptAsync(
            IInvocation invocation,
            Func<IInvocation, Task> proceed )
        {
            try
            {
                await proceed( invocation )
                    .ConfigureAwait( false );
            }
            catch( ServiceFaultException exception )
            {
                if( TryGetSpecificException( exception, out var specificException ) )
                {
                    throw specificException;
                }

                // A bare throw rethrows the original exception and keeps its stack trace when no
                // mapping applies.
                throw;
            }
        }

        /// <summary>
        /// Calls that return a result take the same path as the overload without a result, and the
        /// result is returned unchanged on success.
        /// </summary>
        protected override async Task<TResult> InterceptAsync<TResult>(
            IInvocation invocation,
            Func<IInvocation, Task<TResult>> proceed )
        {
            try
            {
                return await proceed( invocation )
                           .ConfigureAwait( false );
            }
            catch( ServiceFaultException exception )
            {
                if( TryGetSpecificException( exception, out var specificException ) )
                {
                    throw specificException;
                }

                throw;
            }
        }

        private bool TryGetSpecificException(
            ServiceFaultException serviceFaultException,
            out ServiceFaultException specificException )
        {
            // Only a generic FaultException type is accepted; for FaultException<T> the single
            // generic argument T is the detail type used as the map key.
            if( serviceFaultException.InnerException is FaultException faultException
                && faultException.GetType() is { IsGenericType: true } detailedFaultExceptionType )
            {
                var detailType = detailedFaultExceptionType.GenericTypeArguments[ 0 ];

                if( _faultDetailTypeToExceptionTypeMap.Value.TryGetValue(
                    detailType,
                    out var faultExceptionType ) )
                {
                    // A constructor taking the detail object is preferred, so the exception can
                    // carry the typed detail.
                    var constructor = faultExceptionType.GetConstructor( new[] { detailType } );

                    if( constructor != null )
                    {
                        // Detail is read by reflection because T is only known at run time.
                        var detail = detailedFaultExceptionType.GetProperty( "Detail" )
                                                               .GetValue( faultException );

                        specificException = (ServiceFaultException)constructor.Invoke( new[] { detail } );
                    }
                    else
                    {
                        // The fallback needs a (string, Exception) constructor; the message and
                        // the original FaultException become the new exception's message and inner
                        // exception.
                        specificException = (ServiceFaultException)
                            Activator.CreateInstance( faultExceptionType, faultException.Message, faultException );
                    }

                    return true;
                }
            }

            // A plain FaultException, a non-fault inner exception, or a detail type missing from
            // the map all end here.
            specificException = null;

            return false;
        }
    }
}
