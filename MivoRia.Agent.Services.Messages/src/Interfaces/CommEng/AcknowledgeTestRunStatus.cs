namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// Defines status codes that the <see cref="IAcknowledgeTestRunResponseMessage" /> transmits, which are either success
/// or remediable failure values.
/// </summary>
public enum AcknowledgeTestRunStatus
{
    /// <summary>
    /// The acknowledgement of the test run was successfully reported.
    /// </summary>
    Success,
    
    /// <summary>
    /// The message was rejected because the test has expired, which in practice means
    /// the test was running significantly long past the test timeout for the monitor
    /// set ID.
    /// </summary>
    TestExpired
}
