/*
 * Declares ordering the monitor types in a set of flags by priority for a given monitor set.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Dto.Interfaces
{
    public interface ITestMonitorTypeDiscriminatorBo
    {
        IEnumerable<AvailableMonitorTypeFlags> GetPrioritizedMonitorTypes(AvailableMonitorTypeFlags monitorFlags, MonitorSetId monitorSet);
    }
}
