/*
 * Exposes a get-only DNS response split into its query record and three record lists, additionals,
 * answers and authorities, all sharing one answer record type.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceResponseData
    {
        IReadOnlyList<IDnsTraceResponseRecordAnswer> ListAdditionals { get; }
        IReadOnlyList<IDnsTraceResponseRecordAnswer> ListAnswers { get; }
        IReadOnlyList<IDnsTraceResponseRecordAnswer> ListAuthorities { get; }
        IDnsTraceResponseRecordQuery Query { get; }
        byte Version { get; }
    }
}
