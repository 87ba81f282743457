using System;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

/// <summary>
/// Maps a <see cref="ITestEnvelope"/> containing <see cref="BrowserMonitorTestResultsModel"/> to <see cref="BrowserMonitorTestResultsModel"/>.
/// </summary>
internal class BrowserResultsMapper : IMapper<ITestEnvelope, BrowserMonitorTestResultsModel>
{
    /// <summary>
    /// Maps a <see cref="ITestEnvelope"/> to <see cref="BrowserMonitorTestResultsModel"/>.
    /// </summary>
    /// <param name="source">The results message envelop.</param>
    /// <returns>The mapped model.</returns>
    public BrowserMonitorTestResultsModel Map(ITestEnvelope source)
    {
        ArgumentNullException.ThrowIfNull(source);

        var destination = new BrowserMonitorTestResultsModel();
        MapInto(source, destination);

        return destination;
    }

    /// <summary>
    /// Maps a <see cref="ITestEnvelope"/> to a <see cref="BrowserMonitorTestResultsModel"/>.
    /// </summary>
    /// <param name="source">The results message envelop.</param>
    /// <param name="destination">The model to map to.</param>
    public void MapInto(ITestEnvelope source, BrowserMonitorTestResultsModel destination)
    {
        // The whole mapper graph is built on every call, so no state is shared between envelopes
        // and concurrent calls need no locking.
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(destination);

        var encodedDataBufferTextConverter = new EncodedDataBufferTextConverter();
        // The waterfall mapper and the step mapper must be built first, because the step mapper
        // needs both the page mapper and the waterfall mapper from its constructor.
        IMapper<IMetricItem, WaterfallRequestResultModel> waterfallRequestResultMapper = new WaterfallRequestResultMapper(encodedDataBufferTextConverter);
        IMapper<IStepResults, BrowserPageResultModel> browserPageResultMapper = new BrowserPageResultMapper();
        IMapper<IStepResults, BrowserStepResultsModel> browserStepResultsMapper = new BrowserStepResultsMapper(browserPageResultMapper, waterfallRequestResultMapper);
        var globalVariableDictionaryConverter = new GlobalVariableDictionaryConverter();
        var testManagementResultsMapper = new TestManagementResultsMapper<BrowserMonitorTestResultsModel>();

        // The last mapper is given only its collaborators; all envelope-level mapping is passed on
        // to it.
        IMapper<ITestEnvelope, BrowserMonitorTestResultsModel> mapper = new BrowserMonitorTestResultsMapper(browserStepResultsMapper, globalVariableDictionaryConverter, testManagementResultsMapper);

        mapper.MapInto(source, destination);
    }
}
