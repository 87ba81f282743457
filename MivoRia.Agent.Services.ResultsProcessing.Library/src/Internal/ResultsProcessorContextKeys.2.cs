namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal
{
    /// <summary>
    /// Shared context-dictionary keys. The "TestResultsProcessor::" prefix keeps them apart from
    /// other keys such as "KeyID" or child test id markers.
    /// </summary>
    public static class ResultsProcessorContextKeys
    {
        /// <summary>
        /// Defines the context key for holding the primary monitor type in context of a test. TestEnvelope.MonitorType holds the correct value for a child test.
        /// </summary>
        public const string MonitorTypeContextKey = "TestResultsProcessor::MonitorType";

        /// <summary>
        /// Defines the context key used to hold the TestTime value.
        /// </summary>
        public const string TestTimeContextKey = "TestResultsProcessor::TestTime";

        /// <summary>
        /// Context key raised when it is determined that the response has a result failure
        /// </summary>
        public const string HasFailureContextKey = "TestResultsProcessor::HasFailure";

        /// <summary>
        /// Context key raised when it is determined that the page response has a failure
        /// </summary>
        public const string HasPageFailureContextKey = "TestResultsProcessor::HasPageFailure";
    }
}
