using System.Linq;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Byte-backed; 0 to 15 follow the ICMP destination unreachable code numbering, with 254 and
    /// 255 added at the top of the byte range.
    /// </summary>
    public enum AvailablePingProbeDestinationUnreachableCode : byte
    {
        NetUnreachable = 0,
        HostUnreachable = 1,
        ProtocolUnreachable = 2,
        PortUnreachable = 3,
        FragmentationNeededAndDontFragmentWasSet = 4,
        SourceRouteFailed = 5,
        DestinationNetworkUnknown = 6,
        DestinationHostUnknown = 7,
        SourceHostIsolated = 8,
        CommunicationWithDestinationNetworkIsAdministrativelyProhibited = 9,
        CommunicationWithDestinationHostIsAdministrativelyProhibited = 10,
        DestinationNetworkUnreachableForTypeOfService = 11,
        DestinationHostUnreachableForTypeOfService = 12,
        CommunicationAdministrativelyProhibited = 13,
        HostPrecedenceViolation = 14,
        PrecedenceCutoffInEffect = 15,

        /// <summary>
        /// Additional code (Not originally defined) for when the response from
        /// the destination doesn't match one of the pre-defined codes above.
        /// </summary>
        Unknown = 254,
        
        /// <summary>
        /// Additional code (Not originally defined) indicating success.
        /// </summary>
        Success = 255,
        // members the BackEndDataObjects code (022/084) uses
        Other = 253,
        SuccessValue = Success
    }
}
