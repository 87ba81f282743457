using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// Provides a success or failure state reporting from the <see cref="IAcknowledgeTestRunMessage" />
/// message type.
/// </summary>
[MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
public interface IAcknowledgeTestRunMessage : IMessage
{
    /// <summary>
    /// Gets the global variables to apply to post-run storage invocations.
    /// </summary>
    public GlobalVariables GlobalVariables { get; }

    /// <summary>
    /// Gets the mode (scheduled or instant) and ID of the test to acknowledge from the <see cref="ITestsAvailableMessage" />
    /// handling of the CommEng. This must not be <see cref="TestId.Invalid" />.
    ///
    /// This identifies the test being acknowledged as run by the test engine.
    /// </summary>
    TestId TestId { get; }

    /// <summary>
    /// Gets the ID of the monitor set reported to the CommEng via the <see cref="ISubscribeToTestsMessage" />.
    /// This identifies
    /// from <see cref="IRequestContentMessage" /> instruction of what monitor set retrievals to fetch.
    /// </summary>
    MonitorSetId MonitorSet { get; }

    /// <summary>
    /// Gets the UTC time of when the tests were published to the TestEng. Whenever
    /// this value is null, it leaves the CommEng to handle the tests retrieved in
    /// accordance with the <see cref="ReportImmediately" /> property and the <see cref="CommEngSettings.RunImmediateTestsASAP" />
    /// option.
    /// </summary>
    public DateTime UtcReportTime { get; }
}
