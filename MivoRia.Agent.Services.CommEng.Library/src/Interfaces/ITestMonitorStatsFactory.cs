/*
 * Builds one test monitor stats entry from a monitor type, error flags and total test time in
 * milliseconds.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

internal interface ITestMonitorStatsFactory
{
    ITestMonitorStats Create(AvailableMonitorType monitorType, bool hasError, bool hasPageError, Milliseconds totalTestTime);
}
