/*
 * Trace route fallback reasons numbered 0 to 5, with Unknown at 255; a cast of 6 to 254 gives an
 * unnamed value.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum TraceRouteFallbackReason : int
    {
        None                          = 0,
        SackNotPermitted              = 1,
        MalformedSackOption           = 2,
        UnexpectedIntervalOverlap     = 3,
        
        CannotCompleteHandshake       = 4,
        MissingSackOption             = 5,
        
        Unknown                       = 255,
    }
}
