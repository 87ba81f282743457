/*
 * Returns the mapper that builds a TDestination results model for a given monitor type. The
 * mappers come from an Autofac keyed index, which the container fills from mappers registered
 * under each flag value. Create does one exact-key lookup and never falls back to another mapper.
 */
using Autofac.Features.Indexed;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

internal sealed class ResultsMapperFactory<TDestination>
    : IResultsMapperFactory<TDestination> where TDestination : MonitorTestResultsModel
{
    private readonly IIndex<AvailableMonitorTypeFlags, IMapper<IMonitorTestResults, TDestination>> _mappers;

    public ResultsMapperFactory(IIndex<AvailableMonitorTypeFlags, IMapper<IMonitorTestResults, TDestination>> mappers)
        => _mappers = mappers ?? throw new System.ArgumentNullException(nameof(mappers));

    public IMapper<IMonitorTestResults, TDestination> Create(AvailableMonitorTypeFlags monitorType)
    {
        // A monitor type with no keyed registration ends here with NotSupportedException, which
        // names both the flag and the destination type.
        if (!_mappers.TryGetValue(monitorType, out IMapper<IMonitorTestResults, TDestination>? mapper))
        {
            throw new System.NotSupportedException(
                $"Harmony model construction does not support monitor configuration '{monitorType}' for '{typeof(TDestination).Name}'.");
        }

        return mapper;
    }
}
