using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// Indicates to supply test run statistics between the test engine and common engine. This is a single test
/// message to perform. This message is dispatched from the target TestEng to the source CommEng to appropriately
/// count tests and their stats against each other. The local TestEng uses this to count results on its own harness.
/// </summary>
[MessageStyle(MessageDirection.Outbound, MessageVisibility.External)]
public interface ITestMonitorStatsMessage : IMessage
{
    /// <summary>
    /// Gets a flag indicating if there was a test failure.
    /// </summary>
    [MessageDescription("Flag indicating if there was a test failure.")]
    bool HasFailure { get; set; }

    /// <summary>
    /// Gets a flag indicating if there was a page failure. This is only relevant to website based tests.
    /// </summary>
    [MessageDescription("Flag indicating if there was a page failure. This is only relevant to website based tests.")]
    bool HasPageFailure { get; }
    
    /// <summary>
    /// Gets the primary monitor type of the test.
    /// </summary>
    AvailableMonitorType MonitorType { get; }
    
    /// <summary>
    /// Gets the test ID to which the stats message is being sent against.
    /// </summary>
    TestId TestId { get; }
    
    /// <summary>
    /// Gets a time in milliseconds that the test run took to complete the test.
    /// </summary>
    Milliseconds TestTime { get; }
}
