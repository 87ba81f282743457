/*
 * Workflow step that reads the monitor type, test time, failure flag and page-failure flag from
 * the envelope's context settings and parses each one. It then sends one test monitor stats
 * message through the dispatcher and passes the envelope to the next step. A missing key, an
 * invalid test ID or an unparsable value throws before anything is dispatched, so the next step is
 * not reached either.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.IO;
using DataKeys = MivoRia.Agent.Services.ResultsProcessing.Library.Internal.ResultsProcessorContextKeys;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

internal class WfDispatchTestMonitorStats : AbstractWorkflowStep<ITestEnvelope>
{
	protected IMessageDispatcher MessageDispatcher
	{
		get;
	}

	protected ITestMonitorStatsMessageFactory TestMonitorStatsMessageFactory
	{
		get;
	}

	public WfDispatchTestMonitorStats(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken, ITestMonitorStatsMessageFactory testMonitorStatsMessageFactory, IMessageDispatcher messageDispatcher)
		: base(nextStep, cancellationToken)
	{
		MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
		TestMonitorStatsMessageFactory = testMonitorStatsMessageFactory ?? throw new ArgumentNullException(nameof(testMonitorStatsMessageFactory));
	}

	public override void Process(ITestEnvelope envelope)
	{
		// Checked first, so a cancelled run neither reads settings, dispatches nor forwards.
		CancellationToken.Token.ThrowIfCancellationRequested();

		// A missing key throws InvalidDataException, while a present key with a bad value throws
		// InvalidOperationException further down.
		if (!TestEnvelopeUtility.TryGetContextSetting(envelope, DataKeys.MonitorTypeContextKey, out string monitorTypeString))
		{
			throw new InvalidDataException($"Data key {nameof(DataKeys.MonitorTypeContextKey)} must be present in ContextSettings.");
		}

		if (!TestEnvelopeUtility.TryGetContextSetting(envelope, DataKeys.TestTimeContextKey, out string testTimeString))
		{
			throw new InvalidDataException($"Data key {nameof(DataKeys.TestTimeContextKey)} must be present in ContextSettings.");
		}

		if (!TestEnvelopeUtility.TryGetContextSetting(envelope, DataKeys.HasFailureContextKey, out string hasFailureString))
		{
			throw new InvalidDataException($"Data key {nameof(DataKeys.HasFailureContextKey)} must be present in ContextSettings.");
		}

		if (!TestEnvelopeUtility.TryGetContextSetting(envelope, DataKeys.HasPageFailureContextKey, out string hasPageFailureString))
		{
			throw new InvalidDataException($"Data key {nameof(DataKeys.HasPageFailureContextKey)} must be present in ContextSettings.");
		}



		// An envelope without a usable test ID is rejected before any value is parsed.
		TestId testId = TestEnvelopeUtility.GetTestId(envelope);
		if (TestId.Invalid == testId)
		{
			throw new InvalidDataException("The testId field is null.");
		}

		// Enum.TryParse here is case-sensitive and also accepts a numeric string, even one
		// matching no defined member.
		if (!Enum.TryParse(monitorTypeString, out AvailableMonitorType monitorType))
		{
			throw new InvalidOperationException($"Enum string {monitorTypeString} is not a valid {typeof(AvailableMonitorType)} value.");
		}

		// The value must fit in an int: "1500" becomes Milliseconds(1500), while a value beyond
		// int range or with a decimal point throws.
		if (!int.TryParse(testTimeString, out int testTime))
		{
			throw new InvalidOperationException($"int string {testTimeString} is not a valid {typeof(int)} value.");
		}

		var time = new Milliseconds(testTime);

		// bool.TryParse accepts "true" or "false" in any case with surrounding whitespace; "1" or
		// "yes" throws.
		if (!bool.TryParse(hasFailureString, out bool hasFailure))
		{
			throw new InvalidOperationException($"bool string {hasFailureString} is not a valid {typeof(bool)} value.");
		}

		if (!bool.TryParse(hasPageFailureString, out bool hasPageFailure))
		{
			throw new InvalidOperationException($"bool string {hasPageFailureString} is not a valid {typeof(bool)} value.");
		}

		ITestMonitorStatsMessage message = TestMonitorStatsMessageFactory.Create(monitorType, TestEnvelopeUtility.GetTestId(envelope), time, hasFailure, hasPageFailure);
		// The message is delivered before the next step runs, so a failure in later steps does not
		// undo it.
		MessageDispatcher.DeliverMessage(message);

		NextStep.Process(envelope);
	}
}
