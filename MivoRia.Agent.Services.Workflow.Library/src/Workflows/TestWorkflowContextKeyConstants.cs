/*
 * Collects the string keys, plus a prefix and one named string, that a test workflow uses to
 * record and read its context state. That state includes whether a test is a child, heartbeat,
 * re-entrant or debug-on-error run, which follow-up tests were dispatched, and whether result
 * processing finished. Keeping every key in one place lets writers and readers agree on the exact
 * spelling.
 */
namespace MivoRia.Agent.Services.Workflow.Library.Workflows
{
    public static class TestWorkflowContextKeyConstants
    {
        /// <summary>
        /// Unlike the other members, this is not a key name but a prefix value.
        /// </summary>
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
        /// This one uses a different spelling style from the hyphenated keys around it, so refer to
        /// the constant instead of retyping the text.
        /// </summary>
        public const string ContextKeyIsHeartBeatTest = "IsHeartbeatTest";
        public const string ContextKeyIsPreAckedForContinuousTest = "Is-Pre-Acked-For-Continuous-Test";
        public const string ContextKeyIsReEntrantTest = "Is-Re-entrant-Test";

        public const string ContextKeyOtelTraceId = "Otel-Trace-Id";

        public const string ContextKeyPrimaryTestId = "Primary-TestID";
        /// <summary>
        /// The primary test's key id uses the bare name "KeyID", while the child's uses
        /// "Child-KeyID".
        /// </summary>
        public const string ContextKeyPrimaryTestKeyId = "KeyID";

        public const string ContextKeyTestResultsProcessingCompleted = "Test-Results-Processing-Completed";
        public const string ContextKeyTestResultsInternalProcessingCompleted =
            "Test-Results-Internal-Processing-Completed";

        /// <summary>
        /// Like the other keys, this is only the name of the entry. What value is stored under it
        /// is decided by the code that sets it.
        /// </summary>
        public const string ContextKeyTrackerExpired = "Tracker-Expired";

        public const string VerifyOnErrorActualRuntimeString = "Verify-On-Error-Actual-Runtime";

        public const string ContextKeyCommEngTestRequestMessageId = "Test-Request-MessageId";

    }
}
