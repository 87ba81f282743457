using System;
using System.Globalization;
using System.Runtime.Serialization;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

[Serializable]
public class WorkflowUnavailableException : Exception
{
  /// <summary>
  /// {0} is the test ID and {1} is an optional suffix; the one-argument constructor leaves the
  /// suffix empty.
  /// </summary>
  private const string MessageDetailsFormat = "Unable to obtain workflow chain{1}, no workflows available to execute test {0}";

  /// <summary>
  /// Gets the test that blocked up the queue and triggered this exception.
  /// </summary>
  /// <value>The test ID.</value>
  public TestId TestId { get; private set; }

  public WorkflowUnavailableException(TestId testId) : base(FormatMessage(testId))
  {
    Initialize(testId);
  }

  public WorkflowUnavailableException(TestId testId, string additionalMessage) : base(FormatMessage(testId, additionalMessage))
  {
    Initialize(testId);
  }

  public WorkflowUnavailableException(TestId testId, Exception inner) : base(FormatMessage(testId), inner)
  {
    Initialize(testId);
  }

  /// <summary>
  /// Serialization restores only the base data; TestId is not restored.
  /// </summary>
  protected WorkflowUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }

  private static string FormatMessage(TestId testId) => string.Format(CultureInfo.InvariantCulture, MessageDetailsFormat, testId, string.Empty);

  /// <summary>
  /// The additional message follows the standard message as plain text; it is not treated as a
  /// format string.
  /// </summary>
  private static string FormatMessage(TestId testId, string additionalMessage) => $"{FormatMessage(testId)}. {SelectValue(additionalMessage, string.Empty)}";

  private static string SelectValue(string value, string defaultIfEmptyOrNull) => !string.IsNullOrWhiteSpace(value) ? value : defaultIfEmptyOrNull;

  private void Initialize(TestId testId)
  {
    this.TestId = testId;
  }
}
