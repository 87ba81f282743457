using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies;

/// <summary>
/// Injectable policy for core server health check worker execution
/// </summary>
internal class CoreServerHealthCheckWorkerPolicy : Policy, ICoreServerHealthCheckWorkerPolicy
{
	#region Properties

	/// <summary>
	/// Gets the core connectivity worker polling frequency
	/// </summary>
	/// <value>
	/// The core connectivity polling frequency
	/// </value>
	public Milliseconds Frequency { get; private set; } = Default.HealthCheckFrequency;
	#endregion

	#region Constructors and Destructors

	/// <summary>
	/// Initializes a new instance of the <see cref="CoreServerHealthCheckWorkerPolicy"/> class.
	/// </summary>
	/// <param name="systemPolicy">The system policy.</param>
	/// <param name="policyDictionary">The policy dictionary.</param>
	public CoreServerHealthCheckWorkerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
		: base(systemPolicy, policyDictionary)
	{
	}

	#endregion

	#region Class: Default

	/// <summary>
	/// Frequency is in Milliseconds, while the tracker and cleaner policies use Seconds.
	/// </summary>
	private static class Default
	{
		#region Properties

		/// <summary>
		/// 120000 ms is 2 minutes, so 120 in the Seconds-based policies stands for the same span.
		/// </summary>
		public static readonly Milliseconds HealthCheckFrequency = new Milliseconds(120000);

		#endregion
	}

	#endregion
}
