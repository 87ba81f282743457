/*
 * Mirrors the get-only DNS response interface with setters, using IList in place of IReadOnlyList
 * so the query and each of the three record lists can be replaced or edited.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceResponseDataMutable
    {
        IList<IDnsTraceResponseRecordAnswer> ListAdditionals { get; set; }
        IList<IDnsTraceResponseRecordAnswer> ListAnswers { get; set; }
        IList<IDnsTraceResponseRecordAnswer> ListAuthorities { get; set; }
        IDnsTraceResponseRecordQuery Query { get; set; }
        byte Version { get; set; }
    }
}
