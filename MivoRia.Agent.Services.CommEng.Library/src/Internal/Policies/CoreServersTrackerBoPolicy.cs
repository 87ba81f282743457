using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies;

/// <summary>
/// Injectable policy for core server tracker's business object operation
/// </summary>
internal class CoreServersTrackerBoPolicy : Policy, ICoreServersTrackerBoPolicy
{
	#region Properties

	/// <summary>
	/// Gets the core servers connectivity success count threshold
	/// </summary>
	/// <value>
	/// The core server connectivity success count threshold.
	/// </value>
	public int SuccessCountThreshold { get; private set; } = Default.SuccessCountThreshold;

	/// <summary>
	/// Gets the core server connectivity success time threshold
	/// </summary>
	/// <value>
	/// The core servers connectivity success time threshold
	/// </value>
	public Seconds SuccessTimeThreshold { get; private set; } = Default.SuccessTimeThreshold;

	/// <summary>
	/// Gets the core server connectivity failure count threshold
	/// </summary>
	/// <value>
	/// The core server connectivity failure count threshold.
	/// </value>
	public int FailureCountThreshold { get; private set; } = Default.FailureCountThreshold;

	/// <summary>
	/// Gets the core servers connectivity failure time threshold
	/// </summary>
	/// <value>
	/// The core servers connectivity failure time threshold
	/// </value>
	public Seconds FailureTimeThreshold { get; private set; } = Default.FailureTimeThreshold;

	#endregion

	#region Constructors and Destructors

	/// <summary>
	/// Initializes a new instance of the <see cref="CoreServersTrackerBoPolicy"/> class.
	/// </summary>
	/// <param name="systemPolicy">The system policy.</param>
	/// <param name="policyDictionary">The policy dictionary.</param>
	public CoreServersTrackerBoPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
		: base(systemPolicy, policyDictionary)
	{
	}

	#endregion

	#region Class: Default

	/// <summary>
	/// Failure thresholds are tighter than success thresholds in both count and time.
	/// </summary>
	private static class Default
	{
		#region Properties

		/// <summary>
		/// Five failures against ten successes, so the failure count is reached in half as many
		/// events.
		/// </summary>
		public const int FailureCountThreshold = 5;

		public const int SuccessCountThreshold = 10;

		/// <summary>
		/// 900 s is 15 minutes.
		/// </summary>
		public static readonly Seconds FailureTimeThreshold = new Seconds(900);

		/// <summary>
		/// 14400 s is 4 hours, 16 times the 900-second failure window.
		/// </summary>
		public static readonly Seconds SuccessTimeThreshold = new Seconds(14400);
		#endregion
	}

	#endregion
}
