/*
 * Read-only and settable views of a division's global variables with their change time in UTC; the
 * read-only side exposes IReadOnlyList and the settable side IList, and List<T> implements both.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDivisionGlobalVariableDataContract
    {
        IReadOnlyList<IGlobalVariableDataContract> GlobalVariables { get; }
        DateTime ChangeDateUtc { get; }
        int DivisionId { get; }
    }

    public interface IDivisionGlobalVariableDataContractMutable
    {
        IList<IGlobalVariableDataContract> GlobalVariables { get; set; }
        DateTime ChangeDateUtc { get; set; }
        int DivisionId { get; set; }
    }
}
