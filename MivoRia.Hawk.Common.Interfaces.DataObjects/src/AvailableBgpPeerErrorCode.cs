using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents BGP peer error codes.
    /// </summary>
    public enum AvailableBgpPeerErrorCode : byte
    {
        /// <summary>
        /// No error - this means the test ran successfully.
        /// </summary>
        None = 0,

        /// <summary>
        /// There is no BGP path for the prefix/origin AS.
        /// </summary>
        NoPath = 1,

        /// <summary>
        /// This result is deprecated.
        /// Errors undefined by mivoria were detected and no action could be followed.
        /// </summary>
        [Obsolete("This was only used for pre-RAI BGP agent handling.")]
        NotInstalled = 2,

        /// <summary>
        /// The node indicates failures in connectivity.
        /// </summary>
        Down = 3,

        /// <summary>
        /// This result is deprecated.
        /// The node dedicated for BGP testing stated no changes took place for reported prefixes.
        /// </summary>
        [Obsolete("This was only used for pre-RAI BGP agent handling.")]
        NoChanges = 4,

        /// <summary>
        /// The Node indicates outages in reported prefixes for the last few days.
        /// </summary>
        NoPathRecently = 5,

        /// <summary>
        /// Specify when the test is disabled for some reason and node received state of ready.
        /// </summary>
        TestDisabled = 6,

        /// <summary>
        /// Peer result with for unknown error code.
        /// </summary>
        Unknown = 255,
        // members the BackEndDataObjects code (022/084) uses
        CreationConnecting = 7,
        ErrorReceived = 8,
        HoldTimerExpired = 9,
        NoError = None,
        OpenMessageError = 10
    }
}
