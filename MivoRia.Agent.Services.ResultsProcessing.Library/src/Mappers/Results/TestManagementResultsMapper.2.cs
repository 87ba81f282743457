/*
 * Copies the runtime and location fields of a test-management record onto any model derived from
 * MonitorTestResultsModel. Being generic lets each model type reuse the same mapper. MapInto also
 * lets a caller fill a model it has already created, as the browser mapper does.
 */
using System;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results
{
    internal class TestManagementResultsMapper<TDestination> : IMapper<ITestManagement, TDestination>
        where TDestination : MonitorTestResultsModel, new()
    {
        public TDestination Map(ITestManagement source)
        {
            ArgumentNullException.ThrowIfNull(source, nameof(source));

            var destination = new TDestination();
            MapInto(source, destination);
            return destination;
        }

        public void MapInto(ITestManagement source, TDestination destination)
        {
            ArgumentNullException.ThrowIfNull(source, nameof(source));
            ArgumentNullException.ThrowIfNull(destination, nameof(destination));

            // The three time values are copied across unchanged.
            destination.ActualRuntime = source.ActualRuntime;
            destination.ExpectedRuntime = source.ExpectedRuntime;
            destination.ReportWindowTime = source.ReportWindowTime;
            destination.SyntheticLocationId = (int)source.NodeLocationId;
        }
    }
}
