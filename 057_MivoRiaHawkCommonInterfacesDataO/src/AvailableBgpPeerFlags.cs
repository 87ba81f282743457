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
    }
}
