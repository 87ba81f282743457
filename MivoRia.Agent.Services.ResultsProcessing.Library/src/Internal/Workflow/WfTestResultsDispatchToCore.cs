/*
 * Final results step that turns a test envelope into core processing work and a report message.
 * Process validates the envelope and copies the begin time into the results. It then builds a
 * TestInfo from the envelope's test and webhook settings and runs the two TestResultProcessor
 * calls in order. Next it marks the context as completed and dispatches a report built from the
 * context settings before handing on. GetTestInfoFromEnvelope is virtual and only reads the
 * envelope, substituting defaults wherever optional data is absent.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

internal class WfTestResultsDispatchToCore
	: AbstractWorkflowStep<ITestEnvelope>
{
	/// <summary>
	/// Context key read by Process. When present, its raw string is copied into the results'
	/// OtherData under a common begin-time key.
	/// </summary>
	private const string ContextKeyTestBeginTime = "TestEng:BeginTime";

	protected virtual ILogger LegacyLogger { get; }

	protected virtual IMessageDispatcher MessageDispatcher { get; }

	protected virtual IReportTestResultsMessageFactory ReportTestResultsMessageFactory { get; }

	protected virtual ITestResultProcessor TestResultProcessor { get; }

	public WfTestResultsDispatchToCore(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken, ITestResultProcessor testResultProcessor, IReportTestResultsMessageFactory reportTestResultsMessageFactory, IMessageDispatcher messageDispatcher, ILogger legacyLogger)
		: base(nextStep, cancellationToken)
	{
		this.LegacyLogger = legacyLogger ?? throw new ArgumentNullException(nameof(legacyLogger));
		this.MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
		this.ReportTestResultsMessageFactory = reportTestResultsMessageFactory ?? throw new ArgumentNullException(nameof(reportTestResultsMessageFactory));
		this.TestResultProcessor = testResultProcessor ?? throw new ArgumentNullException(nameof(testResultProcessor));
	}

	public override void Process(ITestEnvelope value)
	{
		// Validation runs before the cancellation check, so a null or malformed envelope is
		// reported as such even when cancellation was requested.
		this.ValidateTestEnvelope(value);

		this.CancellationToken.Token.ThrowIfCancellationRequested();


		string? testBeginTimeString;
		// The begin time is optional, and a missing key means nothing is written. The cast assumes
		// the results object also implements ITestResultsMutable; otherwise an
		// InvalidCastException is thrown.
		if (value.TryGetContextSetting(WfTestResultsDispatchToCore.ContextKeyTestBeginTime, out testBeginTimeString))
		{
			var mutableResults = (ITestResultsMutable)value.GetTestResults();
			mutableResults.OtherData["common.results.test-begin.datetime"] = testBeginTimeString;
		}

		TestId testId = value.GetTestId();

		var testInfo = this.GetTestInfoFromEnvelope(value);
		// Returns a three-item tuple whose items feed the next call, so end-test processing and
		// queuing must run after this results processing.
		var processedResults = this
			.TestResultProcessor
			.DoTestEngResultsProcessing(
				testEnvelope: value,
				testInfo: testInfo,
				log: this.LegacyLogger);

		// A null result goes to the base class's failure handling, with a message naming the test
		// id.
		if (null == processedResults)
		{
			base.ThrowFailedProcessingException(
				$"INTERNAL INTEGRITY FAILURE! Upstream test results processing " +
				$"failed to return processed results for test {testId}. Test is dropped.");
		}

		this
			.TestResultProcessor
			.DoTestEngEndTestProcessingAndQueuing(
				processedResults.Item1,
				processedResults.Item2,
				processedResults.Item3);


		// Context Values

		var envelope = (ITestEnvelopeMutable)value;
		// The completion flag is stored as the string "True" and is written before the report
		// message is created from the context settings.
		envelope.ContextSettings["Test-Results-Processing-Completed"] = bool.TrueString;

		// Message

		var message = this.ReportTestResultsMessageFactory.Create(
			value.GetContextSettings(),
			value.GetMonitorSetId(),
			testId,
			null);
		this.MessageDispatcher.DeliverMessage(message);


		// The next step runs only after the report has been handed to the dispatcher.
		base.NextStep.Process(value);
	}

	/// <summary>
	/// Maps the envelope's test and management data onto a TestInfo. Optional collections that are
	/// null become empty lists, while optional objects stay null. Enum and id values are narrowed
	/// with explicit casts to the widths the TestInfo constructors take.
	/// </summary>
	protected virtual TestInfo GetTestInfoFromEnvelope(ITestEnvelope envelope)
	{
		var testManagement = envelope.Test.TestManagement;
		var testSettings = envelope.Test.Test;
		var testId = testSettings.TestId;

		// A test counts as global only when its settings' id has the GlobalTest id type.
		var isGlobal = testId.IdType == TestIdType.GlobalTest;

		long nodeLocationId = (long)testManagement.NodeLocationId;
		List<Monitor.Domain.Entities.TestInfoLabel> labels = new List<Monitor.Domain.Entities.TestInfoLabel>();
		if (testManagement.Labels != null)
		{
			foreach (var label in testManagement.Labels)
			{
				labels.Add(new Monitor.Domain.Entities.TestInfoLabel(label.Name, label.Values));
			}
		}

		// With no webhook publish settings, both summary lists stay empty and webhook remains
		// null.
		var webhookSummaries = envelope.GetWebHookPublishSettings();
		var summariesAlertGroupItems = new List<Monitor.Domain.Entities.TestInfoWebhookAlertGroupItem>();
		if (webhookSummaries?.SummaryAlertGroupItems != null)
		{
			foreach (var summaryAlertGroupItem in webhookSummaries.SummaryAlertGroupItems)
			{
				summariesAlertGroupItems.Add(new Monitor.Domain.Entities.TestInfoWebhookAlertGroupItem(
					(long)summaryAlertGroupItem.AlertGroupItemBitFlags,
					(long)summaryAlertGroupItem.AlertSubtypeId,
					(int)summaryAlertGroupItem.AlertTriggerLevelId,
					(int)summaryAlertGroupItem.AlertTypeId,
					(short)summaryAlertGroupItem.AlertTriggerTypeId,
					summaryAlertGroupItem.AssociatedObjectId,
					(int)summaryAlertGroupItem.FilterType,
					summaryAlertGroupItem.Id,
					summaryAlertGroupItem.IsActive,
					(short)summaryAlertGroupItem.MetricTypeId,
					(int)summaryAlertGroupItem.TriggerOperatorTypeId,
					summaryAlertGroupItem.TriggerRangeStart,
					summaryAlertGroupItem.TriggerRangeEnd));
			}
		}

		var summariesRequestHeaders = new List<Monitor.Domain.Entities.TestInfoRequestHeader>();
		if (webhookSummaries?.SummaryRequestHeaders != null)
		{
			foreach (var summaryRequestHeader in webhookSummaries.SummaryRequestHeaders)
			{
				summariesRequestHeaders.Add(new Monitor.Domain.Entities.TestInfoRequestHeader((byte)summaryRequestHeader.RequestHeaderTypeId, summaryRequestHeader.HeaderName, summaryRequestHeader.RequestValue, summaryRequestHeader.ChildHostPattern));
			}
		}

		Monitor.Domain.Entities.TestInfoApiWebhook? webhook = null;
		if (webhookSummaries != null)
		{
			webhook = new Monitor.Domain.Entities.TestInfoApiWebhook(
				(byte)webhookSummaries.PostUrlFormatType,
				webhookSummaries.PostUrl,
				webhookSummaries.CustomizedFormatData,
				(byte)webhookSummaries.CustomizedFormatType,
				(byte)webhookSummaries.PostUrlNumOfAttemptsBeforeAlert,
				summariesAlertGroupItems,
				summariesRequestHeaders,
				webhookSummaries.TestName,
				(int)testId.IdType,
				(long)webhookSummaries.DivisionParentId,
				(int)webhookSummaries.DivisionParentType);
		}

		List<Monitor.Domain.Entities.TestInfoCustomTestDataElement> customTestDataElements = new List<Monitor.Domain.Entities.TestInfoCustomTestDataElement>();
		if (testManagement.CustomTestDataElements != null)
		{
			foreach (var element in testManagement.CustomTestDataElements)
			{
				customTestDataElements.Add(new Monitor.Domain.Entities.TestInfoCustomTestDataElement(
					(int)element.DataBitFlags,
					(int)element.InsightModuleDataType,
					(byte)element.SourceType,
					(byte)element.DataType,
					element.DataFormat,
					element.Id));
			}
		}

		List<Monitor.Domain.Entities.TestInfoAlertGroupItem> alertGroupItems = new List<Monitor.Domain.Entities.TestInfoAlertGroupItem>();
		if (testManagement.AlertGroupItems != null)
		{
			foreach (var item in testManagement.AlertGroupItems)
			{
				alertGroupItems.Add(new Monitor.Domain.Entities.TestInfoAlertGroupItem(
					(int)item.AlertGroupItemBitFlags,
					(byte)item.AlertSubtypeId,
					(byte)item.AlertTriggerLevelId,
					(byte)item.AlertTypeId,
					(byte)item.AlertTriggerTypeId,
					item.AssociatedObjectId,
					item.IsActive,
					(short)item.MetricTypeId,
					(long)testManagement.MonitorTypeBitFlags,
					(byte)item.FilterType,
					item.FilterTypeValue,
					item.Id,
					item.SyntheticErrorTypeBitFlags != null ? (int)item.SyntheticErrorTypeBitFlags : null,
					(byte)item.TriggerOperatorTypeId,
					item.TriggerRegexMatch,
					item.TriggerRangeStart,
					item.TriggerRangeEnd));
			}
		}

		Monitor.Domain.Entities.TestInfoInsight? insight = null;
		Dictionary<string, int>? divisionInsightIndicator = null;
		Dictionary<string, int>? divisionInsightTracepoints = null;

		// Each source dictionary is copied into a new one. An insight is created when at least one
		// source exists, and the other argument may then be null. For example, indicators present
		// and tracepoints null give an insight with a null tracepoints dictionary.
		if (testManagement.DictionaryDivisionInsightIndicators != null)
			divisionInsightIndicator = testManagement.DictionaryDivisionInsightIndicators.ToDictionary(pair => pair.Key, pair => pair.Value);

		if (testManagement.DictionaryDivisionInsightTracepoints != null)
			divisionInsightTracepoints = testManagement.DictionaryDivisionInsightTracepoints.ToDictionary(pair => pair.Key, pair => pair.Value);

		if (divisionInsightIndicator != null || divisionInsightTracepoints != null)
			insight = new Monitor.Domain.Entities.TestInfoInsight(divisionInsightIndicator, divisionInsightTracepoints);

		// -1 marks an absent ping buffer size. For example, a null setting yields -1 and a value
		// of 32 yields 32.
		short pingBufferSize = testSettings.PingBufferSize.HasValue ? (short)testSettings.PingBufferSize.Value : (short)-1;
		var alert = new Monitor.Domain.Entities.TestInfoAlert(
			alertGroupItems,
			testSettings.PingOverride,
			testSettings.PingAttempts,
			pingBufferSize);

		// The base time is parsed as a DateTime binary value. If the key is missing or its value
		// is not a valid long, utcBase stays DateTime.MinValue.
		DateTime utcBase = DateTime.MinValue;
		if (envelope.TryGetContextSetting("Agent20:TimingProvider:UtcBaseTime", out var utcBaseTimeString) && long.TryParse(utcBaseTimeString, out var utcBaseTimeBinary))
		{
			utcBase = DateTime.FromBinary(utcBaseTimeBinary);
		}
		// Falls back to this process's Stopwatch.Frequency when the envelope has no parsable
		// frequency. For example, "10000000" overrides it with 10,000,000 ticks per second.
		long frequency = System.Diagnostics.Stopwatch.Frequency;
		if (envelope.TryGetContextSetting("Agent20:TimingProvider:Frequency", out var frequencyString) && long.TryParse(frequencyString, out var frequencyLong))
		{
			frequency = frequencyLong;
		}

		// Credentials and tokens are copied into new dictionaries, so TestInfo gets its own
		// collections, while null settings stay null.
		Dictionary<string, (TestUserName userName, TestPassword password)>? authCreds = null;
		if (testSettings.AuthenticationCredentials != null)
		{
			authCreds = new Dictionary<string, (TestUserName, TestPassword)>(testSettings.AuthenticationCredentials);
		}
		Dictionary<string, TestToken>? authTokens = null;
		if (testSettings.AuthenticationTokens != null)
		{
			authTokens = new Dictionary<string, TestToken>(testSettings.AuthenticationTokens);
		}
		short testFrequency = 0;
		// Only ping tests supply a continuous frequency; every other test passes 0.
		IPingTest? pingTest = envelope.Test as IPingTest;
		if (pingTest != null)
		{
			testFrequency = pingTest.ContinuousFrequencyMSec;
		}
		// Tests that are not trace-route tests pass a DSCP of 255 and a null ECN. Trace-route
		// tests supply their own DSCP and, when set, their ECN value.
		byte dscp = 255;
		sbyte? ecn = null;
		ITraceRouteTest? traceRouteTest = envelope.Test as ITraceRouteTest;
		if (traceRouteTest != null)
		{
			dscp = traceRouteTest.DscpValue;
			if (traceRouteTest.EcnValue != null)
			{
				ecn = traceRouteTest.EcnValue;
			}
		}

		(bool, string, int)? zoneRegexSettings = null;
		// The zone regex settings are flattened into a tuple, with the flag cast to int.
		if (testManagement.ZoneRegexSettings.HasValue)
		{
			var zoneRegexSettingsValue = testManagement.ZoneRegexSettings.Value;
			zoneRegexSettings = (zoneRegexSettingsValue.IsPatternRegex, zoneRegexSettingsValue.Pattern, (int)zoneRegexSettingsValue.Flag);
		}

		// Arguments are positional, so their order must match the TestInfo constructor exactly.
		var testInfo = new Monitor.Domain.Entities.TestInfo(
			(long)testId,
			(long)testManagement.DivisionId,
			nodeLocationId,
			testManagement.ReportWindowTime,
			testManagement.ExpectedRuntime,
			testManagement.ActualRuntime,
			testManagement.ActualRuntimeSpanOffset,
			isGlobal,
			(long)testManagement.MonitorTypeBitFlags,
			(long)testSettings.TestBitFlags,
			(byte)testManagement.TestTypeId,
			webhook,
			insight,
			customTestDataElements,
			alert,
			testSettings.AuthenticationUserName,
			testSettings.AuthenticationPassword,
			utcBase,
			frequency,
			labels,
			authCreds,
			authTokens,
			testFrequency,
			dscp,
			ecn,
			testSettings.PingOverride,
			zoneRegexSettings);

		return testInfo;
	}

	/// <summary>
	/// Checks run in this order, and the first failure throws. A null envelope gives
	/// ArgumentNullException and every other failure gives InvalidDataException. A MonitorResults
	/// list that exists but is empty is also rejected.
	/// </summary>
	private void ValidateTestEnvelope(ITestEnvelope value)
	{
		if (null == value)
		{
			throw new ArgumentNullException(nameof(value));
		}

		if (null == value.GetContextSettings())
		{
			throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.ContextSettings field is null.");
		}

		if (null == value.Test)
		{
			throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.Test field is null.");
		}

		var testResults = value.GetTestResults();
		if (null == testResults)
		{
			throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.TestResults field is null.");
		}

		if (null == testResults.MonitorResults)
		{
			throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.TestResults.MonitorResults field is null.");
		}

		if (false == testResults.MonitorResults.Any())
		{
			throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.TestResults.MonitorResults field is empty.");
		}
	}
}
