/*
 * Declares a factory that returns a mapper for a given monitor type flag. The mapper turns monitor
 * test results into a destination model, which must derive from MonitorTestResultsModel.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

internal interface IResultsMapperFactory<TDestination>
    where TDestination : MonitorTestResultsModel
{
    IMapper<IMonitorTestResults, TDestination> Create(
        AvailableMonitorTypeFlags monitorType);
}
