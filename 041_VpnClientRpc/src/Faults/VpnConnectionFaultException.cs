using System;
using System.Runtime.Serialization;
using Foundation.Annotations;
using Foundation.Rpc.Client;
using Foundation.Rpc.Client.Faults;
using Vpn.Common.Rpc;
using Vpn.Common.Rpc.Faults;

namespace Vpn.Client.Rpc.Faults
{
    /// <summary>
    /// A failed connection attempt, unpacked from the service's <see cref="VpnConnectionFault"/>.
    /// </summary>
    [Serializable]
    [FaultException(typeof(VpnConnectionFault))]
    public class VpnConnectionFaultException : ServiceFaultException
    {
        public VpnConnectionFaultException([NotNull] VpnConnectionFault fault)
            : base(string.Format("Failed to connect: {0}.", Check.NotNull(fault, nameof(fault)).FaultType))
        {
            FaultType = fault.FaultType;
        }

        protected VpnConnectionFaultException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            FaultType = (ConnectionFailedState)info.GetValue(nameof(FaultType), typeof(ConnectionFailedState));
        }

        public ConnectionFailedState FaultType { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(FaultType), FaultType);
        }
    }
}
