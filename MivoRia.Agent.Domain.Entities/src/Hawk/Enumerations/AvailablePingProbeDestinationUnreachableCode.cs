/*
 * Names why a destination was unreachable by a one-byte code from 0 to 15, with two high values
 * set apart for Unknown and Success.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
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
        /// Unknown 254 and Success 255 sit at the top of the byte range, well away from the reason
        /// codes 0 to 15.
        /// </summary>
        Unknown = 254,
        Success = 255
    }
}
