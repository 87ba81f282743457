using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies;

/// <summary>
/// Injectable policy for data file cache cleaner worker execution
/// </summary>
internal class DataFileCacheCleanerWorkerPolicy : Policy, IDataFileCacheCleanerWorkerPolicy
{
	#region Properties

	/// <inheritdoc />
	public Seconds PollingInterval { get; private set; } = Default.PollingInterval;

	/// <inheritdoc />
	public Seconds OldCacheFilesAge { get; private set; } = Default.OldCacheFilesAge;

	#endregion

	#region Constructors and Destructors

	/// <summary>
	/// Initializes a new instance of the <see cref="DataFileCacheCleanerWorkerPolicy"/> class.
	/// </summary>
	/// <param name="systemPolicy">The system policy.</param>
	/// <param name="policyDictionary">The policy dictionary.</param>
	public DataFileCacheCleanerWorkerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
		: base(systemPolicy, policyDictionary)
	{
	}

	#endregion

	#region Class: Default

	/// <summary>
	/// Both values are in Seconds.
	/// </summary>
	private static class Default
	{
		#region Properties

		/// <summary>
		/// 1800 s is 30 minutes, twice the polling interval.
		/// </summary>
		public static readonly Seconds OldCacheFilesAge = new Seconds(1800);

		/// <summary>
		/// 900 s is 15 minutes. If each pass removes files older than OldCacheFilesAge, a file may
		/// stay for about 45 minutes in all.
		/// </summary>
		public static readonly Seconds PollingInterval = new Seconds(900);

		#endregion
	}

	#endregion
}
