using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;

/// <summary>
/// GetCurrentStatsAndReset is a property with a reset side effect. A second read returns only the
/// stats added since the first, so an extra read, for example in logging, drops a batch.
/// </summary>
internal interface ITestMonitorStatsHarvester
{
    void Add(AvailableMonitorType monitorType, TestId testId, Milliseconds testTime, bool hasFailure, bool hasPageFailure);

    /// <summary>
    /// Outputs the current harvested stats records. Each call resets the internal data after returning the current stats.
    /// </summary>
    IReadOnlyDictionary<AvailableMonitorType, ITestMonitorStats> GetCurrentStatsAndReset { get; }
}
