using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using System;
using System.Linq;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results
{
    // NOTE: Mapping from external inputs must be typed and use TryGet*
    // at the consumer level to prevent cast pitfalls

    /// <summary>
    /// Maps a test envelope into the domain model used for result processing.
    /// </summary>
    internal sealed class ResultsMapper :
        IMapper<ITestEnvelope, ResultsModel>
    {
        private readonly ITestMonitorTypePrioritizerBo _monitorTypePrioritizer;
        private readonly IResultsMapperFactory<BrowserMonitorTestResultsModel> _monitorMapperFactory;
        private readonly IMapper<ITestManagement, BrowserMonitorTestResultsModel> _testManagementMapper;

        /// <summary>
        /// Creates a results mapper that uses the installed monitor mapper factory and test management mapper.
        /// </summary>
        public ResultsMapper(
            ITestMonitorTypePrioritizerBo monitorTypePrioritizer,
            IResultsMapperFactory<BrowserMonitorTestResultsModel> monitorMapperFactory,
            IMapper<ITestManagement, BrowserMonitorTestResultsModel> testManagementMapper)
        {
            _monitorTypePrioritizer =
                monitorTypePrioritizer ?? throw new ArgumentNullException(nameof(monitorTypePrioritizer));
            _monitorMapperFactory =
                monitorMapperFactory ?? throw new ArgumentNullException(nameof(monitorMapperFactory));
            _testManagementMapper =
                testManagementMapper ?? throw new ArgumentNullException(nameof(testManagementMapper));
        }

        /// <summary>
        /// Maps a test envelope into an immutable result processing model.
        /// </summary>
        public ResultsModel Map(ITestEnvelope source)
        {
            ArgumentNullException.ThrowIfNull(source);

            var destination = new ResultsModel();
            MapInto(source, destination);
            return destination;
        }

        /// <summary>
        /// Populates an existing result processing model from a test envelope.
        /// </summary>
        public void MapInto(ITestEnvelope source, ResultsModel destination)
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(destination);

            // Additional validation
            _ = source.Test?.TestManagement ?? throw new ArgumentException(
                "A test envelope must include test management data.", nameof(source));

            // Null or empty monitor results are rejected, so the loop below always has at least
            // one entry.
            _ = source.TestResults?.MonitorResults?.Any() is not true ?
                throw new ArgumentException("A test envelope must include monitor results.", nameof(source)) : true;

            // Map elements
            destination.TestId = source.Test.Test.TestId;
            destination.DivisionId = (int)source.Test.TestManagement.DivisionId;

            // Only the highest-priority monitor type is used. If none is returned, FirstOrDefault
            // gives the enum's default value.
            var monitorType = _monitorTypePrioritizer.GetPrioritizedMonitorTypes(
                source.Test.TestManagement.MonitorTypeBitFlags).FirstOrDefault();

            for(int i = 0; i < source.TestResults.MonitorResults.Count; i++)
            {
                IMonitorTestResults? monitorRes = source.TestResults.MonitorResults[i];

                // Child test results are handled by the workflow processor.
                if (IfChildMonitorResults(monitorRes, out _))
                   continue;

                MonitorTestResultsModel monitorResults = MapMonitorResults(source, monitorRes, monitorType);
                destination.MonitorResults = new[] { monitorResults };
            }
        }

        /// <summary>
        /// Determines whether the monitor result represents a child test result.
        /// </summary>
        private bool IfChildMonitorResults(IMonitorTestResults monitorRes, out AvailableMonitorTypeFlags childTestFlag)
        {
            // CHILD-TEST envelope flag must use the envelope result key, not canonical result metadata.
            return
                MappingValueExtractor.TryGet(
                    monitorRes.OtherData,
                    "Child-Test-Type",
                    out childTestFlag);
        }


        /// <summary>
        /// Maps one non-child monitor result, then overlays test-management data on the same model.
        /// </summary>
        private MonitorTestResultsModel MapMonitorResults(
            ITestEnvelope source, IMonitorTestResults monitorResults, AvailableMonitorTypeFlags monitorType)
        {
            // The mapper is chosen by the test's prioritized monitor type, not by anything in this
            // particular result.
            IMapper<IMonitorTestResults, BrowserMonitorTestResultsModel> monitorMapper =
                _monitorMapperFactory.Create(monitorType);

            // Map standard test information
            BrowserMonitorTestResultsModel destination =
                monitorMapper.Map(source: monitorResults);

            // Apply test-management principals
            _testManagementMapper.MapInto(
                source: source.Test.TestManagement, destination: destination);
            // Assigned after the test-management mapping so this value wins over whatever the
            // earlier mappings wrote.
            destination.MonitorType = (int)monitorType; // fixup

            // Fix-ups
            destination.TargetUrl = source.Test.Test?.Urls?.FirstOrDefault()?.ToString();

            return destination;
        }
    }
}
