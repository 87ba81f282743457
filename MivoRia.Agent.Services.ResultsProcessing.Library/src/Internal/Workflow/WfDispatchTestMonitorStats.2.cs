/*
 * Workflow step that reads four context settings from the envelope, parses them into typed values
 * and dispatches a test monitor stats message before passing the envelope on. All checks run
 * before any parsing, and any missing key, invalid test id or unparsable value throws. When that
 * happens, no message is sent and the next step is not called. The message is delivered before the
 * next step runs.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.IO;

internal class WfDispatchTestMonitorStats : AbstractWorkflowStep<ITestEnvelope>
{
	protected IMessageDispatcher MessageDispatcher { get; }

	protected ITestMonitorStatsMessageFactory TestMonitorStatsMessageFactory { get; }


	public WfDispatchTestMonitorStats(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken, ITestMonitorStatsMessageFactory testMonitorStatsMessageFactory, IMessageDispatcher messageDispatcher) : base(nextStep, cancellationToken)
	{
		this.MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
		this.TestMonitorStatsMessageFactory = testMonitorStatsMessageFactory ?? throw new ArgumentNullException(nameof(testMonitorStatsMessageFactory));
	}

	public override void Process(ITestEnvelope envelope)
	{
		// Cancellation is checked first, so a cancelled run neither validates nor dispatches
		// anything.
		CancellationToken.Token.ThrowIfCancellationRequested();

		string? monitorTypeString;
		// All four keys must exist even if their values are unusable. Presence is checked here,
		// and parsing is deferred until after the test id check.
		if (!envelope.TryGetContextSetting("TestResultsProcessor::MonitorType", out monitorTypeString))
		{
			throw new InvalidDataException("Data key MonitorTypeContextKey must be present in ContextSettings.");
		}

		string? testTimeString;
		if (!envelope.TryGetContextSetting("TestResultsProcessor::TestTime", out testTimeString))
		{
			throw new InvalidDataException("Data key TestTimeContextKey must be present in ContextSettings.");
		}

		string? hasFailureString;
		if (!envelope.TryGetContextSetting("TestResultsProcessor::HasFailure", out hasFailureString))
		{
			throw new InvalidDataException("Data key HasFailureContextKey must be present in ContextSettings.");
		}

		string? hasPageFailureString;
		if (!envelope.TryGetContextSetting("TestResultsProcessor::HasPageFailure", out hasPageFailureString))
		{
			throw new InvalidDataException("Data key HasPageFailureContextKey must be present in ContextSettings.");
		}

		var testId = envelope.GetTestId();
		// An envelope whose test id equals TestId.Invalid is rejected before any value is parsed.
		if (TestId.Invalid == testId)
		{
			throw new InvalidDataException("The testId field is null.");
		}

		Domain.Entities.Hawk.Enumerations.AvailableMonitorType monitorType;
		// Enum.TryParse is case-sensitive here and also accepts numeric strings, including numbers
		// that match no named member.
		if (!Enum.TryParse<Domain.Entities.Hawk.Enumerations.AvailableMonitorType>(monitorTypeString, out monitorType))
		{
			throw new InvalidOperationException($"Enum string {monitorTypeString} is not a valid {typeof(Domain.Entities.Hawk.Enumerations.AvailableMonitorType)} value.");
		}

		int milliseconds;
		// The value is read as whole milliseconds. For example, "1500" becomes a 1500 ms test
		// time, while "1.5" or an empty string throws.
		if (!int.TryParse(testTimeString, out milliseconds))
		{
			throw new InvalidOperationException($"int string {testTimeString} is not a valid {typeof(int)} value.");
		}

		var testTime = new Domain.ValueTypes.Time.Milliseconds(milliseconds);

		bool hasFailure;
		// bool.TryParse ignores case, so "true" and "False" are accepted, while "1" or "yes"
		// throws.
		if (!bool.TryParse(hasFailureString, out hasFailure))
		{
			throw new InvalidOperationException($"bool string {hasFailureString} is not a valid {typeof(bool)} value.");
		}

		bool hasPageFailure;
		if (!bool.TryParse(hasPageFailureString, out hasPageFailure))
		{
			throw new InvalidOperationException($"bool string {hasPageFailureString} is not a valid {typeof(bool)} value.");
		}

		var stats = this
			.TestMonitorStatsMessageFactory
			.Create(
				monitorType,
				envelope.GetTestId(),
				testTime,
				hasFailure,
				hasPageFailure);

		// The stats message is handed to the dispatcher before the envelope moves to the next
		// step.
		this.MessageDispatcher.DeliverMessage(stats);

		base.NextStep.Process(envelope);
	}
}
