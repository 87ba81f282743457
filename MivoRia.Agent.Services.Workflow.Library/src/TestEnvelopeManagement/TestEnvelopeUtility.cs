/*
 * Extension methods that read an ITestEnvelope: the test's identity, type, flags and times from
 * Test.Test and Test.TestManagement, its results, and workflow markers stored as keys in
 * ContextSettings. Most marker checks go through HasContextSetting, which tests only whether a key
 * is present, so a marker counts even when its value is "False". The plain getters dereference the
 * whole chain and throw NullReferenceException on any null link. The OrDefault and OrInvalid
 * variants instead return DateTime.MinValue, null, TestId.Invalid or MonitorSetId.Invalid.
 */
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement
{
    public static class TestEnvelopeUtility
    {
        public static bool DidRunAddOnTests(this ITestEnvelope testEnvelope) =>
            HasContextSetting(testEnvelope, "Has-Dispatched-Add-On-Tests");

        public static bool DidRunDebugOnErrorTests(this ITestEnvelope testEnvelope) =>
            HasContextSetting(testEnvelope, "Has-Dispatched-Debug-on-Error-Tests");

        public static IReadOnlyDictionary<string, string> GetContextSettings(this ITestEnvelope testEnvelope) => testEnvelope.ContextSettings;

        // Hawk's "GroupNumber" is basically what we use as the MonitorSetId for multi-tests.
        public static MonitorSetId GetMonitorSetId(this ITestEnvelope testEnvelope) =>
            // Explicit type conversion for testEnvelope.Test.TestManagement.GroupNumber (int) to MonitorSetId (byte).
            new MonitorSetId((byte)testEnvelope.Test.TestManagement.GroupNumber);

        /// <summary>
        /// Returns MonitorSetId.Invalid when testEnvelope or TestManagement is null.
        /// </summary>
        public static MonitorSetId GetMonitorSetIdOrInvalid(this ITestEnvelope testEnvelope) =>
            testEnvelope?.Test?.TestManagement != null
                // Explicit type conversion for testEnvelope.Test.TestManagement.GroupNumber (int) to MonitorSetId (byte).
                ? new MonitorSetId((byte)testEnvelope.Test.TestManagement.GroupNumber)
                : MonitorSetId.Invalid;

        public static AvailableMonitorTypeFlags GetMonitorTypeBitFlags(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.TestManagement.MonitorTypeBitFlags;

        public static System.DateTime GetTestActualRuntime(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.TestManagement.ActualRuntime;

        /// <summary>
        /// A null envelope, a null Test and a null TestManagement all give DateTime.MinValue, so
        /// callers must treat that value as missing rather than as a real time.
        /// </summary>
        public static System.DateTime GetTestActualRuntimeOrDefault(this ITestEnvelope testEnvelope) =>
            testEnvelope?.Test?.TestManagement?.ActualRuntime ?? System.DateTime.MinValue;

        public static System.DateTime GetTestCreationTime(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.TestManagement.CreationTime;

        public static System.DateTime GetTestCreationTimeOrDefault(this ITestEnvelope testEnvelope) =>
            testEnvelope?.Test?.TestManagement?.CreationTime ?? System.DateTime.MinValue;

        public static System.DateTime GetTestExpectedRuntime(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.TestManagement.ExpectedRuntime;

        public static System.DateTime GetTestExpectedRuntimeOrDefault(this ITestEnvelope testEnvelope) =>
            testEnvelope?.Test?.TestManagement?.ExpectedRuntime ?? System.DateTime.MinValue;

        public static AvailableTestFlag GetTestFlags(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.Test.TestBitFlags;

        public static TestId GetTestId(this ITestEnvelope testEnvelope) => testEnvelope.Test.Test.TestId;

        /// <summary>
        /// Returns TestId.Invalid at the first null among the envelope, Test and Test.Test.
        /// </summary>
        public static TestId GetTestIdOrInvalid(this ITestEnvelope testEnvelope) => testEnvelope?.Test?.Test?.TestId ?? TestId.Invalid;

        /// <summary>
        /// Goes through the throwing GetTestId, so a null link raises NullReferenceException; no
        /// OrInvalid variant exists for the id type.
        /// </summary>
        public static TestIdType GetTestIdType(this ITestEnvelope testEnvelope) => GetTestId(testEnvelope).IdType;

        public static System.DateTime GetTestReportWindowTime(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.TestManagement.ReportWindowTime;

        public static System.DateTime GetTestReportWindowTimeOrDefault(this ITestEnvelope testEnvelope) =>
            testEnvelope?.Test?.TestManagement?.ReportWindowTime ?? System.DateTime.MinValue;

        public static ITestResults GetTestResults(this ITestEnvelope testEnvelope) => testEnvelope.TestResults;

        /// <summary>
        /// Returns null both for a null envelope and for an envelope that has no results.
        /// </summary>
        public static ITestResults GetTestResultsOrDefault(this ITestEnvelope testEnvelope) => testEnvelope?.TestResults;

        public static AvailableTestType GetTestTypeId(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.TestManagement.TestTypeId;

        public static IWebHookPublishSettings GetWebHookPublishSettings(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test.WebHookPublishSettings;

        /// <summary>
        /// Only the key's presence is tested; ContextSettings itself must not be null.
        /// </summary>
        public static bool HasContextSetting(this ITestEnvelope testEnvelope, string contextKey) =>
            testEnvelope.ContextSettings.ContainsKey(contextKey);

        /// <summary>
        /// TestEnvelopeTracker reads the same marker key when it decides whether to send an expired
        /// envelope back for execution.
        /// </summary>
        public static bool HasHeartbeatTestContext(this ITestEnvelope testEnvelope) => HasContextSetting(testEnvelope, "IsHeartbeatTest");

        /// <summary>
        /// Child tests never report pending children. For a primary, any context key starting with
        /// "M99999" whose value is exactly "False" counts as pending. Example:
        /// {"M99999-a":"True","M99999-b":"False"} gives true, while all "True" values or no such
        /// keys give false. The value comparison is case-sensitive, so "false" does not count.
        /// </summary>
        public static bool HasPendingChildTests(this ITestEnvelope testEnvelope) =>
            !IsChildTest(testEnvelope) && GetContextSettings(testEnvelope).Any(kvp => kvp.Key.StartsWith("M99999") && kvp.Value == false.ToString());

        public static bool HasTestFlag(this ITestEnvelope testEnvelope, AvailableTestFlag testFlag) =>
            EnumUtility.HasTestFlag(GetTestFlags(testEnvelope), testFlag);

        // Checks whether the last monitor result of this test carries a monitor state.
        public static bool HasTestMonitorState(this ITestEnvelope testEnvelope)
        {
            var testResults = GetTestResults(testEnvelope);

            // Only the last monitor result is checked, so a state key on an earlier result does
            // not count. Null results, null MonitorResults and an empty list all give false.
            return testResults?.MonitorResults != null
                   && testResults.MonitorResults.Any()
                   && testResults.MonitorResults.Last().OtherData.ContainsKey("common.results.monitor.state");
        }

        public static bool IsChildTest(this ITestEnvelope testEnvelope) => HasContextSetting(testEnvelope, "Is-Child-Test");

        /// <summary>
        /// Requires an IPingTest with the IP and ping flags and a positive ContinuousFrequencyMSec;
        /// a frequency of 0 or less means not continuous.
        /// </summary>
        public static bool IsContinuousPingTest(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test is IPingTest pingTest &&
            HasTestFlag(testEnvelope, AvailableTestFlag.TestIpRequired | AvailableTestFlag.PingEnabled) &&
            pingTest.ContinuousFrequencyMSec > 0;

        public static bool IsDebugOnErrorChildTest(this ITestEnvelope testEnvelope) => HasContextSetting(testEnvelope, "Is-Debug-on-Error-Child-Test");
        public static bool IsDebugOnErrorTest(this ITestEnvelope testEnvelope) => HasContextSetting(testEnvelope, "Is-Debug-on-Error-Test");

        /// <summary>
        /// True only while the heartbeat context marker is absent. Once that marker is present, a
        /// single-object or emulated ping test no longer counts here, and HasHeartbeatTestContext
        /// returns true instead.
        /// </summary>
        public static bool IsHeartbeatTest(this ITestEnvelope testEnvelope) =>
            testEnvelope.Test is (ISingleObjectTest or IEmulatedTest) &&
            HasTestFlag(testEnvelope, AvailableTestFlag.TestIpRequired | AvailableTestFlag.PingEnabled) &&
            !HasHeartbeatTestContext(testEnvelope);

        public static bool IsInstantTest(this ITestEnvelope testEnvelope) =>
            GetTestIdType(testEnvelope) == TestIdType.Instant;

        public static bool IsMultiTest(this ITestEnvelope testEnvelope) =>
            GetTestTypeId(testEnvelope) == AvailableTestType.MultiObject;

        public static bool IsPreAckedForContinuousTest(this ITestEnvelope testEnvelope) =>
            HasContextSetting(testEnvelope, "Is-Pre-Acked-For-Continuous-Test");

        /// <summary>
        /// A re-entrant envelope that is also marked as a child is excluded, so only the primary
        /// qualifies.
        /// </summary>
        public static bool IsReEntrantPrimaryTest(this ITestEnvelope testEnvelope) => IsReEntrantTest(testEnvelope) && !IsChildTest(testEnvelope);

        public static bool IsReEntrantTest(this ITestEnvelope testEnvelope) => HasContextSetting(testEnvelope, "Is-Re-entrant-Test");

        public static bool IsShelvedChildTest(this ITestEnvelope testEnvelope) => HasContextSetting(testEnvelope, "Is-Shelved-Child-Test");

        public static bool IsSingleUrlTest(this ITestEnvelope testEnvelope) =>
            GetTestTypeId(testEnvelope) == AvailableTestType.ConfiguredObject;

        // A test envelope is eligible for re-entry if it has monitor results, is not a child test,
        // has a monitor state and is not already a re-entrant test.
        public static bool IsTestEligibleForReEntry(this ITestEnvelope testEnvelope)
        {
            var isEligibleForReEntry = false;
            var testResults = GetTestResults(testEnvelope);
            // Null or empty monitor results leave the result false. Otherwise the envelope
            // qualifies only when it is not a child, its last monitor result has a state, and it
            // lacks the re-entrant marker, so an envelope already marked re-entrant is not
            // eligible again.
            if (testResults?.MonitorResults != null && testResults.MonitorResults.Any())
            {
                isEligibleForReEntry = !IsChildTest(testEnvelope) && HasTestMonitorState(testEnvelope) && !IsReEntrantTest(testEnvelope);
            }

            return isEligibleForReEntry;
        }

        public static bool IsTestResultsProcessingCompleted(this ITestEnvelope testEnvelope) =>
            HasContextSetting(testEnvelope, "Test-Results-Processing-Completed");

        /// <summary>
        /// TestEnvelopeTracker adds this marker when an envelope's tracking timeout fires.
        /// </summary>
        public static bool IsTrackerExpired(this ITestEnvelope testEnvelope) =>
            HasContextSetting(testEnvelope, "Tracker-Expired");

        public static bool IsVerifyOnErrorTest(this ITestEnvelope testEnvelope) =>
            HasContextSetting(testEnvelope, "common.results.verify-on-error");

        /// <summary>
        /// When the key is absent this returns false and leaves contextValue at its default, null.
        /// </summary>
        public static bool TryGetContextSetting(this ITestEnvelope testEnvelope, string contextKey, out string contextValue) =>
            testEnvelope.ContextSettings.TryGetValue(contextKey, out contextValue);

        /// <summary>
        /// Returns the raw string stored under "Primary-TestID" without parsing it into a TestId.
        /// </summary>
        public static bool TryGetPrimaryTestId(this ITestEnvelope testEnvelope, out string primaryTestId) =>
            TryGetContextSetting(testEnvelope, "Primary-TestID", out primaryTestId);

        public static bool TryGetTestUniqueMessageId(this ITestEnvelope testEnvelope, out string uniqueMessageId) =>
            TryGetContextSetting(testEnvelope, "Test-Request-MessageId", out uniqueMessageId);

    }
}
