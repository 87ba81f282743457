/*
 * Codes for the outcome of a ping probe: -1 and 0 for unknown and success, small legacy codes, a
 * block in the 11000 range, and further codes from 11051 up. Many later names are aliases that
 * reuse an earlier value rather than adding a code.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePingErrorCode
    {
        // Additional codes

        /// <summary>
        /// Not defined, error occurred.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// No error, successfull.
        /// </summary>
        Success = 0,

        // Legacy
        
        ResolveFailure = 3,
        MissingHost = 6,
        WinsockFailure = 7,
        RawSocketFailure = 8,
        SocketOptionFailure = 9,
        LocalHostFailure = 10,
        ResolveLocalHostFailure = 11,
        OtherAddressFailure = 58,

        // Dot.net System.Net.NetworkInformation.IPStatus
        DestinationNetworkUnreachable = 11002,
        DestinationHostUnreachable = 11003,
        DestinationProtocolUnreachable = 11004,
        DestinationPortUnreachable = 11005,
        NoResources = 11006,
        BadOption = 11007,
        HardwareError = 11008,
        PacketTooBig = 11009,
        TimedOut = 11010,
        BadRoute = 11012,
        TtlExpired = 11013,
        TtlReassemblyTimeExceeded = 11014,
        ParameterProblem = 11015,
        SourceQuench = 11016,
        BadDestination = 11018,
        DestinationUnreachable = 11040,
        TimeExceeded = 11041,
        BadHeader = 11042,
        UnrecognizedNextHeader = 11043,
        IcmpError = 11044,
        DestinationScopeMismatch = 11045,
        IpGeneralFailure = 11050,
        // members the BackEndDataObjects code (022/084) uses
        ERROR_SYNTH_LOADBALANCING = 11051,
        Error_Probe_Failure = 11052,
        /// <summary>
        /// None is another name for Success (0) and Timeout for TimedOut (11010). Where a value has
        /// several names, Enum.ToString may return any of them.
        /// </summary>
        None = Success,
        /// <summary>
        /// No member takes 11053 or 11055; the numbers around them skip both.
        /// </summary>
        PingErrorUnknown = 11054,
        Timeout = TimedOut,
        // names used by the Hawk synthetic library (009)
        DestinationHostUnreachableTemporary = DestinationHostUnreachable, FailedOtherReason = PingErrorUnknown,
        HostNameInvalid = ResolveFailure, HostNameTooLong = MissingHost, InvalidUrl = MissingHost,
        /// <summary>
        /// The new codes from here run from 11056 to 11070 without gaps, so the next free value is
        /// 11071.
        /// </summary>
        OtherEndTransactionError = 11056, PingCannotBeParsed = 11057,
        PingDestinationUnreachable = DestinationUnreachable, PingTimeOut = TimedOut, UnableToConnect = 11058,
        UnknownHost = ResolveFailure, UnknownProblem = PingErrorUnknown, WaitingForProbeAttemptsTimedOut = TimedOut,
        ConnectFailure = 11059,
        Default = 11060,
        DnsFailure = 11061,
        ERROR_HOST_UNREACHABLE = 11062,
        ERROR_INVALID_HOST = 11063,
        ERROR_MISSING_HOST = 11064,
        ERROR_TIME_EXCEEDED = 11065,
        ERROR_UNKNOWN = 11066,
        Host_Not_Found = 11067,
        NoRecordsReceived = 11068,
        Other = 11069,
        UrlFailure = 11070
    }
}
