using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// Provides an acknowledgement or error response message type from which a source and destination microservices can
/// indicate success or failure in receiving the messages.
/// </summary>
[MessageStyle(MessageDirection.Outbound, MessageVisibility.External)]
public interface IAcknowledgeTestRunResponseMessage : IMessage
{
  /// <summary>
  /// Gets an integer indicating the status of the request and any auxiliary information as to what can be done by
  /// the recipient to remedy an error.
  /// </summary>
  AcknowledgeTestRunStatus Status { get; }
  
  /// <summary>
  /// Gets the ID of the original message being responded to. This is for request-response purposes so that a request-e initiator
  /// can react to the message contents.
  /// </summary>
  UniqueMessageId SenderId { get; }
  
  /// <summary>
  /// Gets the mode (scheduled or instant) and ID of the test to acknowledge from the <see cref="ITestsAvailableMessage" />
  /// handling of the CommEng. This must not be <see cref="TestId.Invalid" />.
  ///
  /// This identifies the test being acknowledged as run by the test engine.
  /// </summary>
  TestId TestId { get; }
}
