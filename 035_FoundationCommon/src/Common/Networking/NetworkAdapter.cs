using System;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// A network adapter as the system lists it: its name and the name of its driver service.
    /// Adapters with the same name and service are equal.
    /// </summary>
    public sealed class NetworkAdapter : IEquatable<NetworkAdapter>
    {
        public NetworkAdapter(string name, string serviceName)
        {
            Name = name ?? string.Empty;
            ServiceName = serviceName ?? string.Empty;
        }

        public string Name { get; }

        public string ServiceName { get; }

        public bool Equals(NetworkAdapter other) => other != null
                                                    && string.Equals(Name, other.Name, StringComparison.Ordinal)
                                                    && string.Equals(ServiceName, other.ServiceName, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is NetworkAdapter other && Equals(other);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Name);

        public override string ToString() => $"{Name} ({ServiceName})";
    }

    /// <summary>
    /// Why a network adapter could not be used.
    /// </summary>
    public enum NetworkAdapterStatus
    {
        UndefinedError = 0,
        ActionFailed,
        AddressAlreadyExists,
        MissingNetworkInterfacesDetected,
    }

    /// <summary>
    /// Listing or setting up network adapters failed.
    /// </summary>
    [Serializable]
    public class NetworkAdapterException : Exception
    {
        public NetworkAdapterException(NetworkAdapterStatus status, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Status = status;
        }

        protected NetworkAdapterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            Status = (NetworkAdapterStatus)info.GetInt32(nameof(Status));
        }

        public NetworkAdapterStatus Status { get; }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Status), (int)Status);
        }
    }
}
