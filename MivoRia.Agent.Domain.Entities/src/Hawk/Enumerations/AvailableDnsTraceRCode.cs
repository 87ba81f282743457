namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// DNS response code (RCODE, RFC 1035/2136) of a traced server reply; Timeout and Unknown
    /// mark replies that carried no code.
    /// </summary>
    public enum AvailableDnsTraceRCode
    {
        NoError = 0,
        FormErr = 1,
        ServFail = 2,
        NxDomain = 3,
        NotImp = 4,
        Refused = 5,
        YxDomain = 6,
        YxRrSet = 7,
        NxRrSet = 8,
        NotAuth = 9,
        NotZone = 10,
        Timeout = 254,
        Unknown = 255
    }
}
