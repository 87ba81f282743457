/*
 * Gathers test results one at a time through Add, which takes the monitor type, test id, test time
 * and the failure and page-failure flags. The gathered stats are exposed as a read-only dictionary
 * with one entry per monitor type, through a property getter rather than a method.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;

internal interface ITestMonitorStatsHarvester
{
    IReadOnlyDictionary<AvailableMonitorType, ITestMonitorStats> GetCurrentStatsAndReset
    {
        get;
    }

    void Add(AvailableMonitorType monitorType,
             TestId testId,
             Milliseconds testTime,
             bool hasFailure,
             bool hasPageFailure);
}
