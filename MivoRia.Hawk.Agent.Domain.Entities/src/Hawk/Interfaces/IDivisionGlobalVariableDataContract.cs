/*
 * Read-only and settable views of one division's global variables with a UTC change date; the
 * settable form exposes IList where the read-only one exposes IReadOnlyList.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDivisionGlobalVariableDataContract
    {
        DateTime ChangeDateUtc { get; }
        int DivisionId { get; }
        IReadOnlyList<IGlobalVariableDataContract> GlobalVariables { get; }
    }

    public interface IDivisionGlobalVariableDataContractMutable
    {
        DateTime ChangeDateUtc { get; set; }
        int DivisionId { get; set; }
        IList<IGlobalVariableDataContract> GlobalVariables { get; set; }
    }
}
