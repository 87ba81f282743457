/*
 * Declares a contract that takes one AvailableMonitorTypeFlags value and returns a sequence of
 * AvailableMonitorTypeFlags values.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Dto.Interfaces
{
    public interface ITestMonitorTypePrioritizerBo
    {
        IEnumerable<AvailableMonitorTypeFlags> GetPrioritizedMonitorTypes(AvailableMonitorTypeFlags monitorFlags);
    }
}
