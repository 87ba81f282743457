using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using System;
using System.IO;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
  /// <summary>
  /// Generates and dispatches a <see cref="ITestMonitorStatsMessage"/>, and then passes the message envelope to the next step in the workflow.
  /// </summary>
  internal class WfDispatchTestMonitorStats : AbstractWorkflowStep<ITestEnvelope>
  {
    #region Properties

    protected IMessageDispatcher MessageDispatcher { get; }
    protected ITestMonitorStatsMessageFactory TestMonitorStatsMessageFactory { get; }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WfDispatchTestMonitorStats"/> class.
    /// </summary>
    /// <param name="nextStep">The next step in the workflow where the message will be passed on due to a successful condition.</param>
    /// <param name="testMonitorStatsMessageFactory">The factory that has ability to create a specific message to send.</param>
    /// <param name="messageDispatcher">The instance of <see cref="IMessageDispatcher"/> to dispatch the message.</param>
    /// <param name="cancellationToken">The cancellation token for the operation.</param>
    /// <exception cref="ArgumentNullException">If <see cref="messageDispatcher"/> provided is NULL, an exception will be thrown.</exception>
    public WfDispatchTestMonitorStats(
        IWorkflowStep<ITestEnvelope> nextStep,
        ICancellationToken cancellationToken,
        ITestMonitorStatsMessageFactory testMonitorStatsMessageFactory,
        IMessageDispatcher messageDispatcher)
        : base(nextStep, cancellationToken)
    {
      MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
      TestMonitorStatsMessageFactory = testMonitorStatsMessageFactory ?? throw new ArgumentNullException(nameof(testMonitorStatsMessageFactory));
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Process the <see cref="ITestEnvelope"/>, calculate the results, and dispatch the <see cref="ITestMonitorStatsMessage"/>.
    /// </summary>
    /// <param name="envelope">The <see cref="ITestEnvelope"/> on which to do the processing.</param>
    /// <exception cref="OperationCanceledException">Processing has been cancelled.</exception>
    public override void Process(ITestEnvelope envelope)
    {
      // If no other checks cause this to end up returning, we'll dispatch a monitor stats message.
      CancellationToken.Token.ThrowIfCancellationRequested();
      // All four keys are required. Each check runs before any parsing, so a missing key is
      // reported as InvalidDataException ahead of any bad value.
      if (!envelope.ContextSettings.TryGetValue("TestResultProcessor::MonitorType", out var monitorTypeString))
      {
        throw new InvalidDataException("Data key MonitorTypeContextKey must be present in ContextSettings.");
      }

      if (!envelope.ContextSettings.TryGetValue("TestResultProcessor::TestTime", out var testTimeString))
      {
        throw new InvalidDataException("Data key TestTimeContextKey must be present in ContextSettings.");
      }

      if (!envelope.ContextSettings.TryGetValue("TestResultProcessor::HasFailure", out var hasFailureString))
      {
        throw new InvalidDataException("Data key HasFailureContextKey must be present in ContextSettings.");
      }

      if (!envelope.ContextSettings.TryGetValue("TestResultProcessor::HasPageFailure", out var hasPageFailureString))
      {
        throw new InvalidDataException("Data key HasPageFailureContextKey must be present in ContextSettings.");
      }

      // TestId.Invalid is rejected before anything is dispatched.
      var testId = envelope.Test.Test.TestId;
      if (Domain.ValueTypes.Tests.TestId.Invalid == testId)
      {
        throw new InvalidDataException("The testId field is null.");
      }

      // Enum.TryParse accepts numeric strings too and is case-sensitive here, so "5" parses even
      // when no member has that value.
      if (!Enum.TryParse(monitorTypeString, out AvailableMonitorType monitorType))
      {
        throw new InvalidOperationException($"Enum string {monitorTypeString} is not a valid {typeof(AvailableMonitorType)} value.");
      }

      // TestTime is read as whole milliseconds; for example "1500" gives 1.5 seconds. A decimal
      // string such as "1500.0" fails to parse.
      if (!int.TryParse(testTimeString, out var testTimeAsInt))
      {
        throw new InvalidOperationException($"int string {testTimeString} is not a valid {typeof(int)} value.");
      }

      var testRunTime = new Milliseconds(testTimeAsInt);
      // bool.TryParse accepts only "True" or "False", in any case, with surrounding whitespace
      // allowed; "1" fails.
      if (!bool.TryParse(hasFailureString, out var hasFailures))
      {
        throw new InvalidOperationException($"bool string {hasFailureString} is not a valid {typeof(bool)} value.");
      }

      if (!bool.TryParse(hasPageFailureString, out var hasPageFailure))
      {
        throw new InvalidOperationException($"bool string {hasPageFailureString} is not a valid {typeof(bool)} value.");
      }

      var updatedMonitorStatsMessage =
          TestMonitorStatsMessageFactory.Create(monitorType, envelope.Test.Test.TestId, testRunTime, hasFailures, hasPageFailure);
      // Stats are delivered before the next step runs, so a later step that fails does not undo
      // the stats message.
      MessageDispatcher.DeliverMessage(updatedMonitorStatsMessage);

      NextStep.Process(envelope);
    }

    #endregion Methods
  }
}
