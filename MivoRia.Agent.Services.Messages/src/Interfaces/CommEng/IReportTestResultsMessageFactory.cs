using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Factory interface for creating IReportTestResultsMessage instances.
    /// </summary>
    public interface IReportTestResultsMessageFactory
    {
        /// <summary>
        /// Creates a new IReportTestResultsMessage instance with the specified member field values.
        /// </summary>
        /// <param name="context">
        /// The dictionary of string-string pairs containing settings relating to the context of the necessary test run of
        /// matching enhancers and post-processors. For legacy PTR tests, this dictionary contains 'Custom' and 'AssignedCustom'
        /// settings that are files that must be accepted by matching test enhancers.
        /// 'AssignedCustom' is a dynamically assigned enhancer that has been assigned in accordance with the global policy
        /// CPInternal.UseAssignedCustomPostRetrieval in the TestProcessingQueue instance that processed the tests.
        /// This must not be null.
        /// </param>
        /// <param name="monitorSet">
        /// The test monitor set ID of the test that generated these test results. This must not be MonitorSetId.Invalid.
        /// </param>
        /// <param name="testId">
        /// The mode (scheduled or instant) and id of the test that generated these test results. This must not be TestId.Invalid.
        /// </param>
        /// <param name="results">
        /// The test results object graph. This is represented in the Core Hawk data model and must not be null.
        /// </param>
        /// <returns>
        /// A new instance of an <see cref="IReportTestResultsMessage" /> message type.
        /// </returns>
        IReportTestResultsMessage Create(IReadOnlyDictionary<string, string> context,
            MonitorSetId monitorSet,
            TestId testId,
            IResults results);
    }
}
