using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// Reports completed test results to the <see cref="MicroserviceAddress.CommEng" /> instance.
/// </summary>
[MessageDescription("Reports completed and post-processed test results for a single test to the CommEng for collection, batching, and bulk upload processing. " +
                    "The CommEng takes ownership of the test results carried in the Results property. Thereafter, the CommEng will fully manage the handling of " +
                    "the test results, including caching and upload retries. The sender can safely discard the test results once this message is dispatched.\n" +
                    "Additionally, the CommEng will also automatically trigger a request for more tests for the monitor set ID supplied by the MonitorSet property.")]
[MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
public interface IReportTestResultsMessage : IMessage
{
    /// <summary>
    /// Gets the string-string dictionary containing any context settings associated with the test to
    /// which <see cref="Results" /> belongs. Any context settings originally supplied by the
    /// common engine with a test should be provided in this dictionary. This property must
    /// not be null.
    /// </summary>
    [MessageDescription("Gets the string-string dictionary containing any context settings associated with the test to which the supplied test results in Results " +
                        "are associated. Any context settings originally supplied by the CommEng with a test should be provided in this dictionary. This property " +
                        "must not be null.")]
    IReadOnlyDictionary<string, string> Context { get; }

    /// <summary>
    /// Gets the test monitor set ID of the test that generated these test results. This must not
    /// be <see cref="MonitorSetId.Invalid" />.
    /// </summary>
    [MessageDescription("Gets the test monitor set ID of the test that generated these test results. This must not be MonitorSetId.Invalid.")]
    MonitorSetId MonitorSet { get; }

    /// <summary>
    /// Gets the mode (scheduled or instant) and ID of the test that generated these test results. This must not
    /// be <see cref="TestId.Invalid" />.
    /// </summary>
    [MessageDescription("Gets the mode (scheduled or instant) and ID of the test that generated these test results. This must not be TestId.Invalid.")]
    TestId TestId { get; }

    /// <summary>
    /// Gets the test results object graph. This is represented in the Core Hawk data model
    /// and must not be null.
    ///
    /// (TEMPORARY) This property is not yet implemented and is expected to be null until
    /// AZU196300 is implemented.
    /// </summary>
    [MessageDescription("Gets the test results object graph. This is represented in the Core Hawk data model and must not be null.\n" +
                        "(TEMPORARY) This property is not yet implemented and is expected to be null until #AZU196300 is implemented.")]
    IResults Results { get; }
}
