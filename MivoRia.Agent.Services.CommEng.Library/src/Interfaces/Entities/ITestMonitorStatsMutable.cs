/*
 * Settable form of the per-monitor-type test counters. Besides the property setters, it has one
 * increment method per counter, each taking the unsigned amount to add. Total test time is a plain
 * uint here, not a Milliseconds value.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

public interface ITestMonitorStatsMutable
{
    AvailableMonitorType MonitorType { get; set; }

    uint NumberOfTestRuns { get; set; }

    uint NumberOfErrors { get; set; }

    uint NumberOfPageErrors { get; set; }

    uint TotalTestTime { get; set; }


    // Increments
    void IncrementTestRuns(uint value);

    void IncrementErrors(uint value);

    void IncrementPageErrors(uint value);

    void IncrementTotalTestTime(uint value);
}
