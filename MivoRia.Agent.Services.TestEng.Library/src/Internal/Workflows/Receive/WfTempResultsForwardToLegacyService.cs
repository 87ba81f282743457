/*
 * Builds a serialized copy of a finished test's results and settings and posts it as a request
 * message through the dispatcher, but only when the policy is enabled. In that case the envelope
 * is not handed to the next step. When the policy is disabled, the envelope passes through
 * unchanged. Process drives everything: it builds results and a TestInfo from the envelope and
 * serializes them as a one-item batch. MakeRequestContentMessage then combines the policy URL, a
 * fixed header and the payload into one message for MessageDispatcher.
 */
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Legacy;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive;

internal class WfTempResultsForwardToLegacyService : AbstractWorkflowStep<ITestEnvelope>
{
    /// <summary>
    /// Context key whose value, when present, is copied into the results' OtherData under the
    /// begin-time key.
    /// </summary>
    private const string ContextKeyTestBeginTime = "TestEng:BeginTime";

    private const string HttpContentTypeHeaderName = "Content-Type";

    /// <summary>
    /// The serialized payload is raw bytes, so it is sent as a generic binary body.
    /// </summary>
    private const string HttpContentTypeHeaderValue = "application/octet-stream";

    protected virtual IMessageDispatcher MessageDispatcher { get; }

    /// <summary>
    /// Supplies Enabled, MaxPostRetryCount and the root URL. It is also passed where the base
    /// policy interface is expected.
    /// </summary>
    protected virtual IWfTestResultsForwardToLegacyServicePolicy2 Policy { get; }

    protected virtual IRequestContentMessageFactory RequestContentMessageFactory { get; }

    protected virtual ITestResultsSerializer Serializer { get; }

    protected virtual ITestResultsFactory TestResultsFactory { get; }

    public WfTempResultsForwardToLegacyService(IWorkflowStep<ITestEnvelope> nextStep, IWfTestResultsForwardToLegacyServicePolicy2 policy, IRequestContentMessageFactory requestContentMessageFactory, IMessageDispatcher messageDispatcher, ICancellationToken cancellationToken, ITestResultsFactory testResultsFactory, ITestResultsSerializer serializer)
        : base(nextStep, cancellationToken)
    {
        Policy = policy;
        RequestContentMessageFactory = requestContentMessageFactory;
        MessageDispatcher = messageDispatcher;
        TestResultsFactory = testResultsFactory;
        Serializer = serializer;
    }

    public override void Process(ITestEnvelope value)
    {
        // Cancellation is checked before any work, so a cancelled step neither posts nor forwards.
        CancellationToken.Token.ThrowIfCancellationRequested();

        if (Policy.Enabled)
        {
            var testId = TestEnvelopeUtility.GetTestId(value);

            // The factory converts the envelope's results into the form the serializer accepts.
            var results = TestResultsFactory.Create(TestEnvelopeUtility.GetTestResults(value));

            var info = GetTestInfoFromEnvelope(value);

            if (TestEnvelopeUtility.TryGetContextSetting(value, ContextKeyTestBeginTime, out var beginTime))
            {
                // The results object must also implement ITestResultsMutable, otherwise this cast
                // throws InvalidCastException. It is cast back so the serialized tuple keeps the
                // read-only type.
                var resultsMutable = (ITestResultsMutable)results;
                resultsMutable.OtherData["common.results.test-begin.datetime"] = beginTime;
                results = (ITestResults)resultsMutable;
            }

            var testData = Tuple.Create(results, info);
            // Results and info travel as a pair inside a one-element array, so the serializer
            // always receives a batch of exactly one test.
            var encoded = Serializer.Serialize(new[] { testData });

            var message = MakeRequestContentMessage(encoded, value);
            // NextStep is not called in this branch.
            MessageDispatcher.DeliverMessage(message);
        }
        else
        {
            // With forwarding disabled, the envelope continues down the workflow untouched.
            NextStep.Process(value);
        }
    }

    /// <summary>
    /// Only one header is sent, the content type. The returned array is wrapped again per payload
    /// in CreateRequestContentMessage.
    /// </summary>
    protected virtual KeyValuePair<string, string>[] CreateHttpHeaders()
    {
        return new[]
        {
            KeyValuePair.Create(HttpContentTypeHeaderName, HttpContentTypeHeaderValue),
        };
    }

    protected virtual IRequestContentMessage CreateRequestContentMessage(Uri uri, KeyValuePair<string, string>[] httpHeaders, IReadOnlyList<byte> encodedSendData)
    {
        // The same URI is repeated MaxPostRetryCount times. A count of 3 gives three identical
        // entries, and 0 gives an empty array. A negative count makes Enumerable.Repeat throw
        // ArgumentOutOfRangeException. Headers and payload are each wrapped in a single-element
        // collection.
        return RequestContentMessageFactory.Create(Enumerable.Repeat(uri, Policy.MaxPostRetryCount).ToArray(), new[] { httpHeaders }, new List<IReadOnlyList<byte>>()
        {
            encodedSendData
        });
    }

    protected virtual IRequestContentMessage MakeRequestContentMessage(IReadOnlyList<byte> encodedSendData, ITestEnvelope testEnvelope)
    {
        // The URL, headers and message are built in that order. Each step is virtual, so a
        // subclass can replace one without touching the others.
        var uri = GetSnsPostQueryUrl(Policy, testEnvelope);
        var httpHeaders = CreateHttpHeaders();
        var requestContentMessage = CreateRequestContentMessage(uri, httpHeaders, encodedSendData);

        return requestContentMessage;
    }

    protected virtual Uri GetSnsPostQueryUrl(IWfTestResultsForwardToLegacyServicePolicy policy, ITestEnvelope testEnvelope)
    {
        var rootUri = policy.HawkSNSPostResultRootUrl;

        // The query string is joined by plain concatenation, so the root URL must not already
        // contain a query.
        var uri = rootUri + "?TestEng=1";

        // The Uri constructor throws UriFormatException unless the result is a valid absolute URI,
        // for example when the root is null or empty.
        return new Uri(uri);
    }

    /// <summary>
    /// Flattens the envelope's test-management and test-settings data into one TestInfo. Absent
    /// collections become empty lists and absent optional groups become null. Enums and ids are
    /// narrowed to the numeric widths TestInfo takes.
    /// </summary>
    protected virtual TestInfo GetTestInfoFromEnvelope(ITestEnvelope envelope)
    {
        var transaction = envelope.Test.TestManagement;
        var testSettings = envelope.Test.Test;

        // True only for the NetworkSensorInitiatedPing id type.
        var idIsNsHawk = testSettings.TestId.IdType == Domain.ValueTypes.Tests.TestIdType.NetworkSensorInitiatedPing;

        var nodeLocationId = (long)transaction.NodeLocationId;
        var labels = new List<TestInfoLabel>();

        // A null label collection yields an empty list, not null.
        if (transaction.Labels != null)
        {
            foreach (var label in transaction.Labels)
            {
                labels.Add(new TestInfoLabel(label.Name, label.Values));
            }
        }

        // Webhook settings may be absent. Then both webhook lists stay empty and apiWebHook stays
        // null.
        var apiWebHookSettings = TestEnvelopeUtility.GetWebHookPublishSettings(envelope);

        var apiWebHookAlertGroupItems = new List<TestInfoWebhookAlertGroupItem>();
        if (apiWebHookSettings?.SummaryAlertGroupItems != null)
        {
            foreach (var item in apiWebHookSettings.SummaryAlertGroupItems)
            {
                // Each alert item keeps its own field order and casts, which differ from the
                // transaction-level alert items below.
                apiWebHookAlertGroupItems.Add(new TestInfoWebhookAlertGroupItem(
                    (long)item.AlertGroupItemBitFlags,
                    (uint)item.AlertSubtypeId,
                    (int)item.AlertTriggerLevelId,
                    (int)item.AlertTypeId,
                    (short)item.AlertTriggerTypeId,
                    item.AssociatedObjectId,
                    (int)item.FilterType,
                    item.Id,
                    item.IsActive,
                    (short)item.MetricTypeId,
                    (int)item.TriggerOperatorTypeId,
                    item.TriggerRangeStart,
                    item.TriggerRangeEnd));
            }
        }

        var apiWebHookRequestHeaders = new List<TestInfoRequestHeader>();
        if (apiWebHookSettings?.SummaryRequestHeaders != null)
        {
            foreach (var header in apiWebHookSettings.SummaryRequestHeaders)
            {
                apiWebHookRequestHeaders.Add(new TestInfoRequestHeader(
                    (byte)header.RequestHeaderTypeId,
                    header.HeaderName,
                    header.RequestValue,
                    header.ChildHostPattern));
            }
        }

        TestInfoApiWebhook? apiWebHook = null;
        if (apiWebHookSettings != null)
        {
            apiWebHook = new TestInfoApiWebhook(
                (byte)apiWebHookSettings.PostUrlFormatType,
                apiWebHookSettings.PostUrl,
                apiWebHookSettings.CustomizedFormatData,
                (byte)apiWebHookSettings.CustomizedFormatType,
                (byte)apiWebHookSettings.PostUrlNumOfAttemptsBeforeAlert,
                apiWebHookAlertGroupItems,
                apiWebHookRequestHeaders,
                apiWebHookSettings.TestName,
                (int)testSettings.TestId.IdType,
                (long)apiWebHookSettings.DivisionParentId,
                (int)apiWebHookSettings.DivisionParentType);
        }

        var customTestDataElements = new List<TestInfoCustomTestDataElement>();
        if (transaction.CustomTestDataElements != null)
        {
            foreach (var ctde in transaction.CustomTestDataElements)
            {
                customTestDataElements.Add(new TestInfoCustomTestDataElement(
                    (int)ctde.DataBitFlags,
                    (int)ctde.InsightModuleDataType,
                    (byte)ctde.SourceType,
                    (byte)ctde.DataType,
                    ctde.DataFormat,
                    ctde.Id));
            }
        }

        var alertGroupItems = new List<TestInfoAlertGroupItem>();
        if (transaction.AlertGroupItems != null)
        {
            foreach (var item in transaction.AlertGroupItems)
            {
                // Every transaction alert item carries the transaction's MonitorTypeBitFlags, not
                // a per-item value.
                alertGroupItems.Add(new TestInfoAlertGroupItem(
                    (int)item.AlertGroupItemBitFlags,
                    (byte)item.AlertSubtypeId,
                    (byte)item.AlertTriggerLevelId,
                    (byte)item.AlertTypeId,
                    (byte)item.AlertTriggerTypeId,
                    item.AssociatedObjectId,
                    item.IsActive,
                    (short)item.MetricTypeId,
                    (long)transaction.MonitorTypeBitFlags,
                    (byte)item.FilterType,
                    item.FilterTypeValue,
                    item.Id,
                    (int?)item.SyntheticErrorTypeBitFlags,
                    (byte)item.TriggerOperatorTypeId,
                    item.TriggerRegexMatch,
                    item.TriggerRangeStart,
                    item.TriggerRangeEnd));
            }
        }

        TestInfoInsight? apiInsights = null;
        Dictionary<String, Int32>? indicatorItems = null;
        Dictionary<String, Int32>? tracepointsItems = null;
        // The dictionaries are copied with ToDictionary, so TestInfo holds its own instances.
        if (transaction.DictionaryDivisionInsightIndicators != null)
            indicatorItems = transaction.DictionaryDivisionInsightIndicators.ToDictionary(pair => pair.Key, pair => pair.Value);
        if (transaction.DictionaryDivisionInsightTracepoints != null)
            tracepointsItems = transaction.DictionaryDivisionInsightTracepoints.ToDictionary(pair => pair.Key, pair => pair.Value);
        // Insights are null only when both dictionaries are absent. If just one is present, the
        // other is passed as null.
        if (indicatorItems != null || tracepointsItems != null)
            apiInsights = new TestInfoInsight(indicatorItems, tracepointsItems);

        // A missing buffer size becomes -1. A value of 64 passes through as 64.
        var pingBufferSize = testSettings.PingBufferSize.HasValue ? (short)testSettings.PingBufferSize.Value : (short)-1;
        var alertGroupPings = new TestInfoAlert(alertGroupItems, testSettings.PingOverride, testSettings.PingAttempts, pingBufferSize);

        // Without a parsable context value, the base time stays DateTime.MinValue. The context
        // value is read as DateTime binary form, so "0" gives a zero-tick time.
        var utcBaseTime = DateTime.MinValue;
        if (TestEnvelopeUtility.TryGetContextSetting(envelope, "Agent20:TimingProvider:UtcBaseTime", out var utcBaseTimeStr) &&
            long.TryParse(utcBaseTimeStr, out var utcBaseTimeBinary))
        {
            utcBaseTime = DateTime.FromBinary(utcBaseTimeBinary);
        }

        // Defaults to this process's Stopwatch.Frequency unless the context supplies a parsable
        // override.
        var stopwatchFrequency = System.Diagnostics.Stopwatch.Frequency;
        if (TestEnvelopeUtility.TryGetContextSetting(envelope, "Agent20:TimingProvider:Frequency", out var stopwatchFrequencyStr) &&
            long.TryParse(stopwatchFrequencyStr, out var stopwatchFrequencyVal))
        {
            stopwatchFrequency = stopwatchFrequencyVal;
        }

        Dictionary<String, (Domain.ValueTypes.Tests.TestUserName userName, Domain.ValueTypes.Tests.TestPassword password)>? authenticationCredentials = null;
        if (testSettings.AuthenticationCredentials is not null)
        {
            // A new dictionary copies the entries, so later changes to the test settings do not
            // affect TestInfo.
            authenticationCredentials = new Dictionary<String, (Domain.ValueTypes.Tests.TestUserName userName, Domain.ValueTypes.Tests.TestPassword password)>(testSettings.AuthenticationCredentials!);
        }

        Dictionary<String, Domain.ValueTypes.Tests.TestToken>? authenticationTokens = null;
        if (testSettings.AuthenticationTokens is not null)
        {
            authenticationTokens = new Dictionary<String, Domain.ValueTypes.Tests.TestToken>(testSettings.AuthenticationTokens!);
        }

        // Stays 0 unless the test is a ping test.
        short pingFrequency = 0;
        if (envelope.Test is Domain.Entities.Test.Interfaces.IPingTest pingTest)
        {
            pingFrequency = pingTest.ContinuousFrequencyMSec;
        }

        // 0xFF and a null ECN are used unless the test is a traceroute test.
        byte dscpValue = 0xFF;
        sbyte? ecnValue = null;
        if (envelope.Test is Domain.Entities.Test.Interfaces.ITraceRouteTest traceTest)
        {
            dscpValue = traceTest.DscpValue;
            ecnValue = traceTest.EcnValue;
        }

        (Boolean isPatternRegex, String pattern, Int32 flag)? testZoneRegexSettings = null;
        if (transaction.ZoneRegexSettings is { } zoneRegexSettings)
        {
            // The flag enum is cast to Int32. The tuple stays null when no zone regex settings
            // exist.
            testZoneRegexSettings = (zoneRegexSettings.IsPatternRegex, zoneRegexSettings.Pattern, (Int32)zoneRegexSettings.Flag);
        }

        // Arguments are positional, so their order must match the TestInfo constructor exactly.
        var info = new TestInfo(
            (long)testSettings.TestId,
            (long)transaction.DivisionId,
            nodeLocationId,
            transaction.ReportWindowTime,
            transaction.ExpectedRuntime,
            transaction.ActualRuntime,
            transaction.ActualRuntimeSpanOffset,
            idIsNsHawk,
            (long)transaction.MonitorTypeBitFlags,
            (long)testSettings.TestBitFlags,
            (byte)transaction.TestTypeId,
            apiWebHook,
            apiInsights,
            customTestDataElements,
            alertGroupPings,
            testSettings.AuthenticationUserName,
            testSettings.AuthenticationPassword,
            utcBaseTime,
            stopwatchFrequency,
            labels,
            authenticationCredentials,
            authenticationTokens,
            pingFrequency,
            dscpValue,
            ecnValue,
            testSettings.PingOverride,
            testZoneRegexSettings);

        return info;
    }
}
