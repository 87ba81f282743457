/*
 * Byte-sized ICMP destination-unreachable codes; values 0–15 equal the code field of an ICMP type
 * 3 message, so a received code casts straight to this enum.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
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
        /// Unknown and Success use 254 and 255, outside the 0–15 ICMP range, so neither can clash
        /// with a real code.
        /// </summary>
        Unknown = 254,
        Success = 255,
    }
}
