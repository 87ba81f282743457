namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal
{
	/// <summary>
	/// ContextKeysUsedByWorkflowStep.
	/// </summary>
	public static class ResultsProcessorContextKeys
	{
		/// <summary>
		/// The monitor type
		/// </summary>
		public const string MonitorTypeContextKey = "TestResultsProcessor::MonitorType";

		/// <summary>
		/// The test time context key
		/// </summary>
		public const string TestTimeContextKey = "TestResultsProcessor::TestTime";

		/// <summary>
		/// The transaction has failure context key
		/// </summary>
		public const string HasFailureContextKey = "TestResultsProcessor::HasFailure";

		/// <summary>
		/// The has page failure context key
		/// </summary>
		public const string HasPageFailureContextKey = "TestResultsProcessor::HasPageFailure";
	}
}
