/*
 * Marks a service fault exception class with the fault detail type it stands for, so that a detail
 * type can be looked up to find its exception class.
 */
using System;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Foundation.Rpc.Client.Faults
{
    [AttributeUsage( AttributeTargets.Class, Inherited = false )]
    public sealed class FaultExceptionAttribute : Attribute
    {
        [PublicAPI]
        public Type DetailType { get; }

        /// <summary>
        /// The detail type must not be null; Check.NotNull rejects it before it is stored.
        /// </summary>
        public FaultExceptionAttribute( [NotNull] Type detailType )
        {
            Check.NotNull( detailType, nameof( detailType ) );

            DetailType = detailType;
        }
    }
}
