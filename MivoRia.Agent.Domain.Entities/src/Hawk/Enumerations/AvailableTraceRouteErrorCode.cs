/*
 * Trace route failure codes stored in one byte, grouped as 0 to 13, a lone 58, 101 to 107 and 131;
 * every member must fit in 0 to 255.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableTraceRouteErrorCode : byte
    {
        None                 = 0, 
        Timeout              = 1 , 
        TooManyHops          = 2 , 
        ResolveFailure       = 3 , 
        TooManyHopFailures   = 4 , 
        Unknown              = 5 , 
        MissingHost          = 6 , 
        WinsockFailure       = 7 , 
        RawSocketFailure     = 8 , 
        SocketOptionFailure  = 9 , 
        LocalHostFailure     = 10, 
        ResolveLocalHostFailure = 11,
        DestinationUnreachable = 12,
        LoopFailure          = 13,

        /// <summary>
        /// WinHttpErrorCode also has a member named OtherAddressFailure, but its value there is
        /// 50058, so the two enums do not convert by cast.
        /// </summary>
        OtherAddressFailure       = 58,

        TraceModeNotSpecified = 101,
        SocketBindFailure = 102,
        SocketIoctlFailure = 103,
        MissingInput = 104,
        ConnectionFailure = 105,
        PacketSendFailure = 106,
        PacketReceiveFailure = 107,

        FallbackForbidden = 131,
    }
}
