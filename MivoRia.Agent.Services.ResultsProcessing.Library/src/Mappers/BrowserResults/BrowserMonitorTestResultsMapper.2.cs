/*
 * Builds a browser monitor results model from a test envelope by combining three injected
 * collaborators. The test-management mapper fills the shared runtime fields. The global-variable
 * converter flattens the first monitor result's extra data, and the step mapper converts each step
 * result. Map creates a new model and hands it to MapInto, so both entry points run the same
 * checks.
 */
using System;
using System.Linq;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults
{
    internal class BrowserMonitorTestResultsMapper : IMapper<ITestEnvelope, BrowserMonitorTestResultsModel>
    {
        private readonly IMapper<IStepResults, BrowserStepResultsModel> _browserStepResultsMapper;
        private readonly IValueConverter<System.Collections.Generic.IReadOnlyDictionary<string, object>, System.Collections.Generic.IReadOnlyDictionary<string, string>> _globalVariableDictionaryConverter;
        private readonly IMapper<ITestManagement, BrowserMonitorTestResultsModel> _testManagementResultsMapper;

        public BrowserMonitorTestResultsMapper(
            IMapper<IStepResults, BrowserStepResultsModel> browserStepResultsMapper,
            IValueConverter<System.Collections.Generic.IReadOnlyDictionary<string, object>, System.Collections.Generic.IReadOnlyDictionary<string, string>> globalVariableDictionaryConverter,
            IMapper<ITestManagement, BrowserMonitorTestResultsModel> testManagementResultsMapper)
        {
            ArgumentNullException.ThrowIfNull(browserStepResultsMapper, nameof(browserStepResultsMapper));
            ArgumentNullException.ThrowIfNull(globalVariableDictionaryConverter, nameof(globalVariableDictionaryConverter));
            ArgumentNullException.ThrowIfNull(testManagementResultsMapper, nameof(testManagementResultsMapper));

            _browserStepResultsMapper = browserStepResultsMapper;
            _globalVariableDictionaryConverter = globalVariableDictionaryConverter;
            _testManagementResultsMapper = testManagementResultsMapper;
        }

        public BrowserMonitorTestResultsModel Map(ITestEnvelope source)
        {
            ArgumentNullException.ThrowIfNull(source, nameof(source));

            var destination = new BrowserMonitorTestResultsModel();
            MapInto(source, destination);
            return destination;
        }

        public void MapInto(ITestEnvelope source, BrowserMonitorTestResultsModel destination)
        {
            ArgumentNullException.ThrowIfNull(source, nameof(source));
            ArgumentNullException.ThrowIfNull(destination, nameof(destination));

            // Only the first monitor result is read. A missing results container, a missing list
            // or an empty list all raise ArgumentException before the destination is written.
            var monitorResults = source.TestResults?.MonitorResults?.FirstOrDefault()
                ?? throw new ArgumentException("A test envelope must include monitor results.", nameof(source));

            // Writes the runtime and location fields straight into this destination instance
            // rather than building a separate model.
            _testManagementResultsMapper.MapInto(source.Test?.TestManagement, destination);
            // Takes the first URL of the test as a string, or null when there are none.
            destination.TargetUrl = source.Test.Test?.Urls?.FirstOrDefault()?.ToString();
            destination.GlobalVariables = _globalVariableDictionaryConverter.Convert(monitorResults.OtherData);
            // Steps are mapped one by one in their original order. A null step list becomes an
            // empty list, so consumers never see null here.
            destination.StepResults = monitorResults.StepResults?
                .Select(step => _browserStepResultsMapper.Map(step))
                .ToList()
                ?? [];
        }
    }
}
