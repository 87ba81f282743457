/*
 * Lookup that gives, for each monitor type flag, the primary test type and its monitor schema
 * string.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Dto.Interfaces
{
    public interface IMonitorTypeSchemeIdTable
    {
        Type GetPrimaryTestType(AvailableMonitorTypeFlags monitorType);

        string GetTestMonitorSchema(AvailableMonitorTypeFlags monitorType);
    }
}
