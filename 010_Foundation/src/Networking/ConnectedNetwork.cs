using System;
using Foundation.Extensions;

namespace Foundation.Networking
{
    /// <summary>
    /// Represents a network that the computer is connected to or was once connected to.
    /// </summary>
    public sealed class ConnectedNetwork
    {
        /// <summary>
        /// Initializes a new <see cref="ConnectedNetwork" /> instance.
        /// </summary>
        /// <param name="id">The identifier of the network.</param>
        /// <param name="groupId">The group identifier that the network belongs to. Used in finding associated network adapters.</param>
        public ConnectedNetwork(Guid id, Guid groupId)
        {
            // AdapterId, IsConnected and IsConnectedToInternet keep their defaults until set
            // internally.
            Id = id;
            GroupId = groupId;
        }

        /// <summary>
        /// Gets the network identifier.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the group identifier that the network belongs to.
        /// </summary>
        public Guid GroupId { get; }

        /// <summary>
        /// Gets the network adapter identifier if this network is connected.
        /// </summary>
        public Guid AdapterId { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this network is connected.
        /// </summary>
        public bool IsConnected { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the internet is reachable through this network.
        /// </summary>
        public bool IsConnectedToInternet { get; internal set; }

        /// <summary>
        /// Gets the connectivity state of this network.
        /// </summary>
        internal NETWORKLIST.NLM_CONNECTIVITY Connectivity { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Braces come from the "B" Guid format, e.g. "Id: {…}, IsConnected: True,
            // IsConnectedToInternet: False".
            string[] value =
            {
                $"{nameof(Id)}: {Id:B}",
                $"{nameof(IsConnected)}: {IsConnected}",
                $"{nameof(IsConnectedToInternet)}: {IsConnectedToInternet}"
            };
            return String.Join(", ", value);
        }

        /// <summary>
        /// Setting Connectivity does not refresh the flags, so call this after each assignment.
        /// </summary>
        internal void UpdateConnectivity()
        {
            // Only the IPv4 flags are read, so a network with IPv6 connectivity alone reports
            // false for both flags.
            IsConnected = Connectivity.HasFlags(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_SUBNET) || Connectivity.HasFlags(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_LOCALNETWORK);
            IsConnectedToInternet = Connectivity.HasFlags(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET);
        }
    }
}
