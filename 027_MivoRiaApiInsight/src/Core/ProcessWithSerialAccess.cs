/*
 * Extends Process with an explicit lock that callers take with Lock and release with Unlock.
 * Because the lock object is static, one holder at a time blocks every instance.
 */
using System.Threading;
using System.Diagnostics;

namespace MivoRia.Api.Insight.Core
{
	public class ProcessWithSerialAccess : Process
	{
		/// <summary>
		/// Static, so it is shared by all instances, not one per process.
		/// </summary>
		private static object _lock = new object();
		private bool _disposed;

		public void Lock()
		{
			Monitor.Enter(_lock);
		}

		public void Unlock()
		{
			Monitor.Exit(_lock);
		}

		#region finalization and disposal

		public new void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				// Takes the lock only if it is free, so disposal never waits. It releases the lock
				// only when it acquired it here.
				bool done = Monitor.TryEnter(_lock);

				base.Dispose(disposing);

				this._disposed = true;

				if (done)
				{
					this.Unlock();
				}
			}
		}

		~ProcessWithSerialAccess()
		{
			this.Dispose(false);
		}

		#endregion
	}
}
