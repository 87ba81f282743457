/*
 * A Process whose Lock and Unlock share one static monitor across all instances, so callers can
 * serialize work on these processes.
 */
namespace MivoRia.Api.Insight.Core {
    using System;
	using System.Diagnostics;

	public class ProcessWithSerialAccess : Process {
        private bool _disposed = false;
        private static object _lock = new object();

		public void Lock() { System.Threading.Monitor.Enter(_lock); }
        public void Unlock() { System.Threading.Monitor.Exit(_lock); }

		public new void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		protected override void Dispose(bool disposing) {
            if (!_disposed) {
                // TryEnter doesn't wait for the monitor, and the monitor is released afterwards
                // only if this call took it.
                bool hasLock = System.Threading.Monitor.TryEnter(_lock);
                base.Dispose(disposing);
                _disposed = true;
                if (hasLock) {
                    Unlock();
                }
            }
        }

		~ProcessWithSerialAccess() {
            Dispose(false);
        }
    }
}
