/*
 * Watches a child process through an anonymous inbound pipe. The constructor creates the pipe and
 * an inheritable client handle string, which the caller hands to the child. Start then launches
 * two unawaited tasks that share one linked cancellation source. ReadLoopAsync stamps
 * _lastHeartbeatTicks for every byte the child writes. MonitorHeartbeatsAsync polls that stamp and
 * kills the whole process tree once it is older than the timeout. Stop, external cancellation or
 * the process's Exited event ends both tasks. Start must run after the process has started,
 * because it reads the process Id and closes the server's copy of the client handle.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal
{
	public class KeepaliveManager : IKeepaliveManager
	{
		private readonly Process _process;
		private readonly ILog _logger;
		private readonly CancellationToken _externalCancellation;
		private readonly Seconds _heartbeatTimeout;
		private readonly Milliseconds _watchdogInterval;

		private AnonymousPipeServerStream _pipeServer;
		private CancellationTokenSource _internalCts;
		/// <summary>
		/// Holds UtcNow ticks. The read loop writes it and the watchdog reads it on other threads,
		/// hence the Volatile calls.
		/// </summary>
		private long _lastHeartbeatTicks;
		private string _clientHandleString;
		private int _stopped; // 0=running, 1=stopped (idempotency guard)
		private int _started; // 0=not started, 1=started (idempotency guard)

		public KeepaliveManager(ILog logger, CancellationToken externalCancellation, Process process, Seconds heartbeatTimeout, Milliseconds watchdogInterval)
		{
			_logger = logger;
			_externalCancellation = externalCancellation;
			_process = process;
			_heartbeatTimeout = heartbeatTimeout;
			_watchdogInterval = watchdogInterval;
			_lastHeartbeatTicks = DateTime.UtcNow.Ticks;
			SetupPipe();
		}

		public void Start()
		{
			// Idempotency guard - only start once
			if (Interlocked.Exchange(ref _started, 1) == 1)
			{
				_logger.Debug("[KeepaliveManager] Start already called; skipping.");
				return;
			}

			// Linked to the external token, so either the caller's cancellation or Stop ends both
			// loops.
			_internalCts = CancellationTokenSource.CreateLinkedTokenSource(_externalCancellation);
			_lastHeartbeatTicks = DateTime.UtcNow.Ticks; // initial heartbeat
			_logger.Info($"[KeepaliveManager] Worker {_process.Id} registered (pipe created). Heartbeat timeout: {_heartbeatTimeout}s, Watchdog interval: {_watchdogInterval}ms");
			HookProcessExit();
			// The child must already hold its inherited copy of the client handle. Closing the
			// server's copy lets the pipe report end of file once the child closes its end.
			_pipeServer.DisposeLocalCopyOfClientHandle();

			// Neither task is awaited; they run until cancellation, pipe close or a timeout kill.
			_ = ReadLoopAsync(_internalCts.Token);
			_ = MonitorHeartbeatsAsync(_internalCts.Token);
		}

		public void Stop()
		{
			// Idempotency guard - only stop once
			if (Interlocked.Exchange(ref _stopped, 1) == 1)
				return;

			_logger.Info("[KeepaliveManager] Stop invoked; cleaning up.");

			try
			{
				// Cancelling and then disposing the pipe ends a pending ReadAsync with
				// OperationCanceledException or ObjectDisposedException, and ends the watchdog's
				// delay. Both loops treat these as a normal exit.
				_internalCts?.Cancel();
				_internalCts?.Dispose();
				_internalCts = null;
			}
			catch (ObjectDisposedException ex)
			{
				_logger.Debug($"[KeepaliveManager] Cancellation token already disposed during shutdown; skipping: {ex.Message}");
				_internalCts = null;
			}
			catch (Exception ex)
			{
				_logger.Debug($"[KeepaliveManager] Cancellation token cleanup skipped (cancellation expected): {ex.Message}");
			}

			try
			{
				_pipeServer?.Dispose();
				_pipeServer = null;
			}
			catch (Exception ex)
			{
				_logger.Info($"[KeepaliveManager] Pipe server dispose failed: {ex.Message}");
			}
		}

		public string GetKeepAliveFD()
		{
			if (_clientHandleString == null)
			{
				_logger.Info($"[KeepaliveManager] Keepalive pipe has not been initialized; returning null.");
				return null;
			}
			
			return _clientHandleString;
		}

		private void SetupPipe()
		{
			// In direction means the agent only reads, and Inheritable lets the child process
			// inherit the client end.
			_pipeServer = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
			_clientHandleString = _pipeServer.GetClientHandleAsString();
			// Handle inheritance into the child requires starting the process without the shell.
			_process.StartInfo.UseShellExecute = false;
		}

		private async Task ReadLoopAsync(CancellationToken ct)
		{
			try
			{
				// One-byte reads make every byte a separate heartbeat; the byte's value only
				// appears in the debug log.
				var buffer = new byte[1];
				while (!ct.IsCancellationRequested)
				{
					int read;
					try
					{
						read = await _pipeServer.ReadAsync(buffer, 0, 1, ct);
					}
					catch (IOException)
					{
						_logger.Info($"[KeepaliveManager] Worker {_process.Id} pipe closed.");
						break;
					}
					catch (ObjectDisposedException)
					{
						_logger.Info($"[KeepaliveManager] Worker {_process.Id} pipe disposed.");
						break;
					}
					catch (OperationCanceledException)
					{
						break;
					}

					// Zero bytes means the child closed its write end. Heartbeats stop here, so
					// unless the process exits or Stop runs, the watchdog kills it once the
					// timeout passes.
					if (read == 0)
					{
						_logger.Info($"[KeepaliveManager] Worker {_process.Id} pipe EOF reached.");
						break;
					}

					Volatile.Write(ref _lastHeartbeatTicks, DateTime.UtcNow.Ticks);
					_logger.Debug($"[KeepaliveManager] Received heartbeat: {buffer[0]} '{(char)buffer[0]}'");
				}
			}
			catch (Exception ex)
			{
				_logger.Info($"[KeepaliveManager] ReadLoop error: {ex.Message}");
			}
		}

		private void HookProcessExit()
		{
			_process.EnableRaisingEvents = true;
			// Exited can fire on another thread. Stop's Interlocked guard lets both this handler
			// and the watchdog call it while cleanup still runs only once.
			_process.Exited += (s, e) =>
			{
				_logger.Info($"[KeepaliveManager] Worker {_process.Id} exited.");
				Stop();
			};
		}

		private async Task MonitorHeartbeatsAsync(CancellationToken ct)
		{
			while (!ct.IsCancellationRequested)
			{
				var lastHeartbeat = new DateTime(Volatile.Read(ref _lastHeartbeatTicks), DateTimeKind.Utc);
				// Example: with a 30-second timeout and a 1000 ms interval, a worker that stops
				// writing at t=0 is killed on the first check after t=30, so by about t=31.
				if (DateTime.UtcNow - lastHeartbeat > TimeSpan.FromSeconds((long)_heartbeatTimeout))
				{
					_logger.Info($"[KeepaliveManager] Worker {(IsProcessAvailable(_process) ? _process.Id.ToString() : "n/a")} unresponsive, killing...");

					try
					{
						// Always try to kill - the process object is still valid even if it has exited
						// This ensures we kill the process BEFORE calling Stop() which might dispose resources
						_process.Kill(entireProcessTree: true);
					}
					catch (Exception ex)
					{
						var pidInfo = IsProcessAvailable(_process) ? _process.Id.ToString() : "n/a";
						_logger.Info($"[KeepaliveManager] Failed to kill worker {pidInfo}: {ex.Message}");
					}

					// Note: The process Exited event handler (HookProcessExit) will also call Stop()
					// via async callback, but having explicit Stop() here ensures immediate cleanup
					Stop();
					break;
				}

				// The delay uses the same token, so Stop or external cancellation ends the wait at
				// once instead of after a full interval.
				try { await Task.Delay((int)_watchdogInterval, ct); } catch (TaskCanceledException) { break; }
			}
		}

		private bool IsProcessAvailable(Process p)
		{
			try
			{
				if (p == null)
				{
					_logger.Info($"[KeepaliveManager] Process reference is null.");
					return false;
				}
				// Any exception, such as one from a Process object with no associated process,
				// counts as unavailable.
				return !p.HasExited;
			}
			catch { return false; }
		}
	}
}
