/*
 * Supplies the query-string parameter names, plus one action value, that an acknowledge-test-run
 * worker reads through IAcknowledgeTestRunWorkerPolicy. Each get-only property takes its value
 * once from the matching constant in the nested Default class. The constructor adds nothing and
 * only forwards the system policy and policy dictionary to the Policy base.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies;

internal class AcknowledgeTestRunWorkerPolicy : Policy, IAcknowledgeTestRunWorkerPolicy
{
	#region Properties

	public string QueryParameterAction { get; } = Default.QueryParameterAction;

	public string QueryParameterActionValueAckTestRunResponse { get; } = Default.QueryParameterActionValueAckTestRunResponse;

	public string QueryParameterEmulatedPlusTestFlag { get; } = Default.QueryParameterEmulatedPlusTestFlag;

	public string QueryParameterGlobalVariables { get; } = Default.QueryParameterGlobalVariables;

	public string QueryParameterInstantTestId { get; } = Default.QueryParameterInstantTestId;

	public string QueryParameterMaxTests { get; } = Default.QueryParameterMaxTests;

	public string QueryParameterMonitorSetId { get; } = Default.QueryParameterMonitorSetId;

	public string QueryParameterScheduledTestId { get; } = Default.QueryParameterScheduledTestId;

	public string QueryParameterUtcReportWindowTime { get; } = Default.QueryParameterUtcReportWindowTime;

	#endregion

	#region Ctors

	public AcknowledgeTestRunWorkerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
		: base(systemPolicy, policyDictionary)
	{
	}

	#endregion

	#region Class: Default

	/// <summary>
	/// The outer properties have no setter in this class, so each instance exposes these constant
	/// strings as they stand here, and changing a key means editing its constant.
	/// </summary>
	private static class Default
	{
		#region Properties

		public const string QueryParameterAction = "a";

		public const string QueryParameterActionValueAckTestRunResponse = "s";

		public const string QueryParameterEmulatedPlusTestFlag = "e";

		public const string QueryParameterGlobalVariables = "g";

		public const string QueryParameterInstantTestId = "i";

		public const string QueryParameterMaxTests = "n";

		/// <summary>
		/// This is the only two-character key; every other key is a single letter.
		/// </summary>
		public const string QueryParameterMonitorSetId = "mg";

		public const string QueryParameterScheduledTestId = "t";

		public const string QueryParameterUtcReportWindowTime = "w";

		#endregion
	}

	#endregion
}
