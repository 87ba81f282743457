/*
 * Copies an OpenTelemetry trace id from the envelope's context settings into each monitor result
 * of web tests. It then always forwards the envelope. Non-web tests, or web tests without the
 * "Otel-Trace-Id" setting, pass through unchanged. A null envelope or null results throws before
 * anything else runs.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System.IO;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

internal class WfTestResultsExtractAndApplyTraceId
	: AbstractWorkflowStep<ITestEnvelope>
{
	public WfTestResultsExtractAndApplyTraceId(
		IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
		: base(nextStep, cancellationToken)
	{
	}

	public override void Process(ITestEnvelope value)
	{
		if (null == value)
		{
			throw new InvalidDataException("ITestEnvelope value cannot be null.");
		}

		var testResults = value.GetTestResults();
		if (null == testResults)
		{
			throw new InvalidDataException("value.TestResults cannot be null.");
		}

		// 0 check if web test
		if (value.Test is IWebTest
			&& value.TryGetContextSetting("Otel-Trace-Id", out string toSend))
		{
			// 1 get trace id from web test context settings
			// 2 fetch monitor high level results
			var mutableResults = (ITestResultsMutable)testResults;
			// 3 in deep results
			foreach (var mr in mutableResults.MonitorResults)
			{
				// 4 apply it to each monitor's deep results
				if (!mr.OtherData.ContainsKey("Is-Child-Test")
					|| !mr.OtherData.ContainsKey("results.otel-trace-id"))
				{
					var mmr = (IMonitorTestResultsMutable)mr;
					mmr.OtherData["results.otel-trace-id"] = toSend;
				}
			}
		}

		this.NextStep.Process(value);
	}
}
