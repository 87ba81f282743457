/*
 * Byte-sized BGP peer problem codes numbered 0–6 in declaration order, so the two obsolete members
 * still hold 2 and 4, Down stays 3, NoPathRecently is 5, TestDisabled is 6 and Unknown is pinned
 * at 255.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpPeerErrorCode : byte
    {
        None,
        NoPath,
        [Obsolete("This was only used for pre-RAI BGP agent handling.")]
        NotInstalled,
        Down,
        [Obsolete("This was only used for pre-RAI BGP agent handling.")]
        NoChanges,
        NoPathRecently,
        TestDisabled,
        Unknown = 255,
    }
}
