/*
 * Copies settings from a test envelope onto test objects that already exist, and returns the same
 * objects. Each method casts its target to the matching mutable interface and overwrites fields in
 * place. Most collections are copied into new lists or dictionaries, and a null source stays null.
 * The authentication and file-reference dictionaries are cast rather than copied, so the target
 * shares those instances with the envelope. The methods share no state and can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

internal class TestObjectMapper : ITestObjectMapper
{

  const AvailableTestType SingleUrlTestType = AvailableTestType.SingleUrl;

  public IBaseTestMutable MapMonitorSpecificSettings(IBaseTest baseTest, ITestEnvelope value)
  {
    // The cast throws InvalidCastException if baseTest does not implement IBaseTestMutable; no
    // copy is made, so the caller's object is the one changed.
    var mapped = (IBaseTestMutable)baseTest;
    var v = value.Test;

    // Both the target and the envelope's test must be ping tests, or the ping fields are left
    // untouched. The two checks are independent, so an object that is both a ping and a
    // trace-route test gets both sets of fields.
    if (baseTest is IPingTest && v is IPingTest ping)
    {
      // Throws if the target is a ping test but not a mutable one.
      var mPing = (IPingTestMutable)mapped;
      mPing.ContinuousFrequencyMSec = ping.ContinuousFrequencyMSec;
      mPing.AttemptCount = ping.AttemptCount;
      mPing.BufferSize = ping.BufferSize;
    }
    if (baseTest is ITraceRouteTest && v is ITraceRouteTest tracert)
    {
      var mTracert = (ITraceRouteTestMutable)mapped;
      mTracert.EcnValue = tracert.EcnValue;
      mTracert.DscpValue = tracert.DscpValue;
    }

    return mapped;
  }

  public ITestManagementMutable MapTestManagement(ITestManagement testManagement, ITestEnvelope value, IMultiTestType? multiTest = null)
  {
    var mapped = (ITestManagementMutable)testManagement;
    var v = value.Test.TestManagement;

    mapped.ActualRuntimeSpanOffset = v.ActualRuntimeSpanOffset;
    // ToList builds a new list, so later changes to the envelope's list do not reach the mapped
    // object.
    mapped.AlertGroupItems = v.AlertGroupItems?.ToList();
    mapped.ApiTransactionScriptType = v.ApiTransactionScriptType;
    mapped.ContinuousFrequencyMSec = v.ContinuousFrequencyMSec;
    mapped.CreationTime = v.CreationTime;
    mapped.CustomTestDataElements = v.CustomTestDataElements?.ToList();
    mapped.DictionaryDivisionInsightIndicators = v.DictionaryDivisionInsightIndicators?.ToDictionary(kv => kv.Key, kv => kv.Value);
    mapped.DictionaryDivisionInsightTracepoints = v.DictionaryDivisionInsightTracepoints?.ToDictionary(kv => kv.Key, kv => kv.Value);
    mapped.DivisionId = v.DivisionId;
    mapped.ExpectedRuntime = v.ExpectedRuntime;
    mapped.GroupNumber = v.GroupNumber;
    mapped.IsUsingCloudStorageOverride = v.IsUsingCloudStorageOverride;
    mapped.Labels = v.Labels?.ToList();
    mapped.MonitorTypeBitFlags = v.MonitorTypeBitFlags;
    mapped.NodeLocationId = v.NodeLocationId;
    mapped.ReportWindowTime = v.ReportWindowTime;
    mapped.RunMinutesFrequency = v.RunMinutesFrequency;
    // Always set to SingleUrl, whatever the envelope's test type is.
    mapped.TestTypeId = SingleUrlTestType;
    mapped.ZoneRegexSettings = v.ZoneRegexSettings;
    mapped.ActualRuntime = v.ActualRuntime;
    // With multiTest, only entries whose Address and NodeId both match are kept; for example,
    // three entries with one match give a one-element list. Without it, every entry is copied.
    mapped.MultiTestInfo = multiTest != null
          ? v.MultiTestInfo.Where(testInfo => testInfo.Address == multiTest.Address && testInfo.NodeId == multiTest.NodeId).ToList()
          : (IList<IMultiTestType>)v.MultiTestInfo.ToList();
    return mapped;
  }

  public ITestSettingsMutable MapTestSettings(ITestSettings testSettings, ITestEnvelope value, IList<Uri> uriList)
  {
    var mapped = (ITestSettingsMutable)testSettings;
    var v = value.Test.Test;

    // A cast, not a copy: the mapped settings hold the envelope's dictionary, and the cast throws
    // if its runtime type is not the target dictionary type.
    mapped.AuthenticationCredentials = (IDictionary<string, (Domain.ValueTypes.Tests.TestUserName, Domain.ValueTypes.Tests.TestPassword)>)v.AuthenticationCredentials;
    mapped.AuthenticationPassword = v.AuthenticationPassword;
    mapped.AuthenticationTokens = (IDictionary<string, Domain.ValueTypes.Tests.TestToken>)v.AuthenticationTokens;
    mapped.AuthenticationUserName = v.AuthenticationUserName;
    mapped.FileReferences = (IDictionary<int, IFileReference>)v.FileReferences;
    mapped.HtmlContent = v.HtmlContent;
    mapped.MaxDownloadBytes = v.MaxDownloadBytes;
    mapped.MaxStepRuntime = v.MaxStepRuntime;
    mapped.PingAttempts = v.PingAttempts;
    mapped.PingBufferSize = v.PingBufferSize;
    mapped.PingOverride = v.PingOverride;
    mapped.RequestHeaders = v.RequestHeaders?.ToList();
    mapped.RequestSendData = v.RequestSendData?.ToList();
    mapped.TestBitFlags = v.TestBitFlags;
    mapped.TestId = v.TestId;
    mapped.TransactionScript = v.TransactionScript;
    // The URLs come from the uriList argument, not from the envelope, and that list is stored as
    // given.
    mapped.Urls = uriList;

    return mapped;
  }

  public IWebHookPublishSettingsMutable MapWebHookPublishSettings(IWebHookPublishSettings webHookPublishSettings, ITestEnvelope value)
  {
    var mapped = (IWebHookPublishSettingsMutable)webHookPublishSettings;

    // Webhook settings are read through TestEnvelopeUtility rather than from value.Test.
    var source = TestEnvelopeUtility.GetWebHookPublishSettings(value);

    mapped.CustomizedFormatData = source.CustomizedFormatData;
    mapped.CustomizedFormatType = source.CustomizedFormatType;
    mapped.DivisionParentId = source.DivisionParentId;
    mapped.DivisionParentType = source.DivisionParentType;
    mapped.PostUrl = source.PostUrl;
    mapped.PostUrlFormatType = source.PostUrlFormatType;
    mapped.PostUrlNumOfAttemptsBeforeAlert = source.PostUrlNumOfAttemptsBeforeAlert;
    mapped.SummaryAlertGroupItems = source.SummaryAlertGroupItems?.ToList();
    mapped.SummaryRequestHeaders = source.SummaryRequestHeaders?.ToList();
    mapped.TestName = source.TestName;

    return mapped;
  }
}
