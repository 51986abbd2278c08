using System;
using System.Runtime.Serialization;
using Foundation.Common.Networking;

namespace Foundation.Vpn
{
    /// <summary>
    /// Connecting failed.
    /// </summary>
    [Serializable]
    public class VpnException : Exception
    {
        public VpnException(string message)
            : base(message)
        {
        }

        public VpnException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected VpnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Connecting failed because of a network adapter; Status says how.
    /// </summary>
    [Serializable]
    public class VpnAdapterException : VpnException
    {
        public VpnAdapterException(NetworkAdapterStatus status)
            : this(status, $"Network adapter failure: {status}.", null)
        {
        }

        public VpnAdapterException(NetworkAdapterStatus status, string message, Exception innerException)
            : base(message, innerException)
        {
            Status = status;
        }

        protected VpnAdapterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Status = (NetworkAdapterStatus)info.GetInt32(nameof(Status));
        }

        public NetworkAdapterStatus Status { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Status), (int)Status);
        }
    }
}
