using System;
using System.Globalization;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Agent.Foundation;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
	/// <summary>
	/// Creates a job pool for this job.
	/// This object only handles a single test.
	/// </summary>
	public class EmulatedUrlWinHttpJobPool : JobPool<EmulatedUrlWinHttpJob>
	{
		#region Local Storage

		/// <summary>
		/// Object starting the base web job pool.
		/// </summary>
		private BaseWinHttpJob _baseWinHttpJob;

		#endregion

		#region Constructors and Initialization/termination

		/// <summary>
		/// Initializes this object.
		/// </summary>
		/// <param name="emulatedWinHttpJob">Calling object that initiated the pool.</param>
		public EmulatedUrlWinHttpJobPool(BaseWinHttpJob emulatedWinHttpJob)
			: base(string.Format(CultureInfo.InvariantCulture, "{0}-#{1}", typeof(EmulatedUrlWinHttpJobPool).Name, emulatedWinHttpJob.PoolIndex),
			EmulatedWinHttpJobPool.MaxHostsPerJob * EmulatedWinHttpJobPool.MaxThreadsPerHost)
		{
			// The owning job is kept so the pool can be traced back to the job whose PoolIndex
			// appears in its name, for example "EmulatedUrlWinHttpJobPool-#3".
			_baseWinHttpJob = emulatedWinHttpJob;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the web job controlling this pool.
		/// </summary>
		public BaseWinHttpJob BaseWinHttpJobObject
		{
			// This returns the job that was passed to the constructor; it is never reassigned
			// afterwards.
			get {
				return _baseWinHttpJob;
			}
		}

		#endregion
	}
}
