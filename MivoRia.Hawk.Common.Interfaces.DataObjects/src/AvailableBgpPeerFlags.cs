using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents flags used for BGP/BFD configurations
    /// </summary>
    [Flags]
    public enum AvailableBgpPeerFlags : int
    {
        /// <summary>
        /// None. The settings are not hint of anything else.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicate that this peer is for IPv4.
        /// </summary>
        IPv4 = 1 << 0,

        /// <summary>
        /// Indicate that this peer is for IPv6.
        /// </summary>
        IPv6 = 1 << 1,

        /// <summary>
        /// Indicate when this Peer should use 4Byte AS Numbers.
        /// </summary>
        Standard = 1 << 2,

        /// <summary>
        /// Indicate when the node must not use BGP extensions.
        /// </summary>
        Basic = 1 << 3,
        // members the BackEndDataObjects code (022/084) uses
        StandardIPv4 = 16,
        StandardIPv6 = 32,
        V4Multicast = 64,
        V4Unicast = 128,
        V4v6MP = 256,
        V6Multicast = 512,
        V6Unicast = 1024
    }
}
