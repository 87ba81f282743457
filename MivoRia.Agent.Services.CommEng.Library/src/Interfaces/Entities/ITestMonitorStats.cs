/*
 * Per-monitor-type test counters for runs, errors, page errors and total test time, all unsigned
 * 32-bit. The mutable form is a separate interface rather than a derived one, and it adds setters
 * and increment methods that take an amount.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

/// <summary>
/// Represents the tests stats for a single monitor.
/// </summary>
public interface ITestMonitorStats
{
    AvailableMonitorType MonitorType { get; }

    uint NumberOfTestRuns { get; }
    uint NumberOfErrors { get; }
    uint NumberOfPageErrors { get; }
    uint TotalTestTime { get; }
}

public interface ITestMonitorStatsMutable
{
    AvailableMonitorType MonitorType { get; set; }

    uint NumberOfTestRuns { get; set; }
    uint NumberOfErrors { get; set; }
    uint NumberOfPageErrors { get; set; }
    uint TotalTestTime { get; set; }

    void IncrementTestRuns(uint value);
    void IncrementErrors(uint value);
    void IncrementPageErrors(uint value);
    void IncrementTotalTestTime(uint value);
}
