/*
 * Builds the stats for a single test from its monitor type, error and page-error flags and test
 * time. It takes Milliseconds, while the stats type stores total time as a uint.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

internal interface ITestMonitorStatsFactory
{
    ITestMonitorStats Create(AvailableMonitorType monitorType, bool hasError, bool hasPageError, Milliseconds totalTestTime);
}
