/*
 * Names ping outcomes by integer code: low codes for resolve, socket and local host failures,
 * codes from 11002 upward for reply statuses, and -1 for anything unmapped.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailablePingErrorCode : int
    {
        Success = 0,
        /// <summary>
        /// NoError is an alias of Success, so both are 0 and ToString on 0 may return either name.
        /// </summary>
        NoError = Success,
        ResolveFailure = 3,
        MissingHost = 6,
        WinsockFailure = 7,
        RawSocketFailure = 8,
        SocketOptionFailure = 9,
        LocalHostFailure = 10,
        ResolveLocalHostFailure = 11,
        OtherAddressFailure = 58,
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
        /// <summary>
        /// Unknown is -1, below every other code, so it cannot collide with any listed status.
        /// </summary>
        Unknown = -1
    }
}
