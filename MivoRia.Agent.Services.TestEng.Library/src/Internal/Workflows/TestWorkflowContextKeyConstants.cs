/*
 * Holds shared string constants for keys and markers used across the test workflows, so that every
 * writer and reader of a key spells it the same way.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
  internal class TestWorkflowContextKeyConstants
  {
    #region Constants

    public const string ContextKeyChildTestIdPrefix = "M99999";
    public const string ContextKeyChildTestKeyId = "Child-KeyID";
    public const string ContextKeyChildKeys = "Child-Keys";
    public const string ContextKeyChildTestRetryCount = "Child-Test-Retry-Count";
    public const string ContextKeyChildTestScheme = "Child-Test-Scheme";
    public const string ContextKeyChildTestType = "Child-Test-Type";
    public const string ContextKeyDispatchedAddOnTests = "Has-Dispatched-Add-On-Tests";
    public const string ContextKeyDispatchedDebugOnErrorTests = "Has-Dispatched-Debug-on-Error-Tests";
    public const string ContextKeyIsChildTest = "Is-Child-Test";
    public const string ContextKeyIsDebugOnErrorTest = "Is-Debug-on-Error-Test";
    public const string ContextKeyIsDebugOnErrorChildTest = "Is-Debug-on-Error-Child-Test";
    public const string ContextKeyIsShelvedChildTest = "Is-Shelved-Child-Test";
    /// <summary>
    /// TestEnvelopeTracker checks for this same text as a literal rather than through the constant,
    /// so the two must be changed together.
    /// </summary>
    public const string ContextKeyIsHeartBeatTest = "IsHeartbeatTest";
    public const string ContextKeyIsPreAckedForContinuousTest = "Is-Pre-Acked-For-Continuous-Test";
    public const string ContextKeyIsReEntrantTest = "Is-Re-entrant-Test";
    public const string ContextKeyOtelTraceId = "Otel-Trace-Id";
    public const string ContextKeyPrimaryTestId = "Primary-TestID";
    public const string ContextKeyPrimaryTestKeyId = "KeyID";
    public const string ContextKeyTestResultsProcessingCompleted = "Test-Results-Processing-Completed";
    /// <summary>
    /// TestEnvelopeTracker writes this key as a literal, with the value "True", when a tracker
    /// times out, so a change here does not reach it.
    /// </summary>
    public const string ContextKeyTrackerExpired = "Tracker-Expired";
    public const string VerifyOnErrorActualRuntimeString = "Verify-On-Error-Actual-Runtime";

    #endregion Constants
  }
}
