/*
 * Read-only counters for one monitor type: test runs, errors, page errors and total test time,
 * each held as an unsigned int.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

public interface ITestMonitorStats
{
    AvailableMonitorType MonitorType { get; }

    uint NumberOfTestRuns { get; }

    uint NumberOfErrors { get; }

    uint NumberOfPageErrors { get; }

    uint TotalTestTime { get; }
}
