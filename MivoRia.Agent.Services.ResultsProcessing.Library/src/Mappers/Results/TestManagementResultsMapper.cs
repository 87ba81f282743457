/*
 * Copies runtime, report window and location fields from a test-management source into any
 * MonitorTestResultsModel subtype, so one generic mapper fills these base fields for every result
 * model. Map creates the destination through its parameterless constructor and delegates to
 * MapInto.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results;

internal class TestManagementResultsMapper<TDestination> : IMapper<ITestManagement, TDestination> where TDestination : MonitorTestResultsModel, new()
{
    public TDestination Map(ITestManagement source)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));

        TDestination result = new TDestination();
        MapInto(source, result);

        return result;
    }

    public void MapInto(ITestManagement source, TDestination destination)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));
        ArgumentNullException.ThrowIfNull(destination, nameof(destination));

        destination.ActualRuntime = source.ActualRuntime;
        destination.ExpectedRuntime = source.ExpectedRuntime;
        destination.ReportWindowTime = source.ReportWindowTime;
        // NodeLocationId is converted to int with an explicit cast.
        destination.SyntheticLocationId = (int)source.NodeLocationId;
    }
}
