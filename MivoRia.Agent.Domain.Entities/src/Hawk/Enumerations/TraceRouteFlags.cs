/*
 * Bit flags on a trace route result; IsSackUsed | IsMtuReliable is 6.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum TraceRouteFlags : int
    {
        None = 0,
        IsFromDebugOnFailure = 1,
        IsSackUsed = 2,
        IsMtuReliable = 4,
    }
}
