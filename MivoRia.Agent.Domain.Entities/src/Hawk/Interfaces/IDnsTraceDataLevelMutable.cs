/*
 * Holds one settable level of a DNS trace: a byte index, the query type, a cache flag, the list of
 * groups on that level and a nested trace for a CNAME.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceDataLevelMutable
    {
        IDnsTraceData CNameDnsTrace { get; set; }
        byte Index { get; set; }
        bool IsCached { get; set; }
        IList<IDnsTraceDataLevelGroup> ListGroups { get; set; }
        AvailableDnsQueryType QueryType { get; set; }
        byte Version { get; set; }
    }
}
