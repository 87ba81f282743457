/*
 * Wraps one web-driver test session and measures CPU ticks around the commands it runs.
 * ExecuteCommand creates the session lazily on a new-session command. New-session, delete-session
 * and status commands go straight through. Every other command is run between a CPU capture and a
 * finally block, which either adds the sample to the shared aggregator or marks the run's CPU
 * metrics unavailable. EndSession returns the session's results, then completes the metrics once,
 * disposes the session and clears it. Later GetExecutionMetrics calls return that same cached
 * metrics object.
 */
using System;
using System.Threading;

using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

using LocalInterfaces = MivoRia.Agent.Monitor.Sdk.Interfaces;
using WdcInterfaces = MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Domain.Entities;


namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	internal class CommandExecutorSession : ICommandExecutorSession, ICommandExecutorSessionTemporary, ITestExecutionMetricsProvider
	{
		readonly IMonitorTestSessionFactory _monitorTestSessionFactory;
		readonly CancellationToken _cancellationToken;
		readonly ICpuProbe _cpuProbe;
		readonly ITestRunCpuTicksAggregator _cpuTicksAggregator;
		readonly ILog _logger;
		/// <summary>
		/// Null until CompleteExecutionMetrics first runs; afterwards it holds the aggregator's
		/// result, which is returned on every later call.
		/// </summary>
		TestExecutionMetrics _executionMetrics;
		IWebDriverSession _session;

		public CommandExecutorSession(IMonitorTestSessionFactory monitorTestSessionFactory, CancellationToken cancellationToken, ICpuProbe cpuProbe, ITestRunCpuTicksAggregator cpuTicksAggregator, ILoggerServices loggerServices)
		{
			_monitorTestSessionFactory = monitorTestSessionFactory;
			_cancellationToken = cancellationToken;
			_cpuProbe = cpuProbe ?? throw new ArgumentNullException(nameof(cpuProbe));
			_cpuTicksAggregator = cpuTicksAggregator ?? throw new ArgumentNullException(nameof(cpuTicksAggregator));
			_logger = loggerServices?.GetLogger(typeof(CommandExecutorSession));
		}

		/// <summary>
		/// Creates and initializes a session only when none exists, so repeated calls return the
		/// same session without initializing it again.
		/// </summary>
		IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
		{
			if (_session == null)
			{
				_session = CreateMonitorTestSession();
				_session.Initialize(desiredCapabilities);
			}
			return _session;
		}

		public ITestResults EndSession()
		{
			try
			{
				return _session.EndSession();
			}
			finally
			{
				CompleteExecutionMetrics();
				_session.Dispose();
				_session = null;
			}
		}

		public WdcInterfaces.IWebDriverCommandResponse ExecuteCommand(WdcInterfaces.IWebDriverCommand command)
		{
			if (command == null) { throw new ArgumentNullException(nameof(command)); }
			if (_session == null)
			{
				_session = BeginSessionOnNewSessionCommand(command);
			}

			// A status command is the only one allowed to run with no session; it is passed a null
			// session.
			if (_session == null && !(command is WdcInterfaces.IStatusCommand)) { throw new InvalidSessionIdException("Mivoria IMAP Test Monitor", WebDriverSessionId.InvalidId); }
			// Session lifecycle and status commands return here and are never CPU-measured.
			if (command is WdcInterfaces.INewSessionCommand || command is WdcInterfaces.IDeleteSessionCommand || command is WdcInterfaces.IStatusCommand)
			{
				return command.Execute(_session);
			}

			var commandName = $"{GetType().Name}.{command.GetType().Name}";
			CpuMeasurement cpuMeasurement = null;

			// A failed capture, whether it returns null or throws, marks CPU metrics unavailable
			// but still lets the command run unmeasured.
			try
			{
				cpuMeasurement = _cpuProbe.Capture(new CpuProbeContext());
				if (cpuMeasurement == null)
				{
					_cpuTicksAggregator.MarkCpuMetricsUnavailable();
				}
			}
			catch (Exception ex)
			{
				_logger?.Warn($"[CpuProbe] Unable to start measurement for {commandName}.", ex);
				_cpuTicksAggregator.MarkCpuMetricsUnavailable();
			}

			// Stays false if Execute throws, so the finally block can tell a normal return from an
			// exception.
			var executed = false;
			try
			{
				var response = command.Execute(_session);
				executed = true;
				return response;
			}
			finally
			{
				// One failed or cancelled command makes the CPU metrics of the whole run
				// unavailable, not just this sample.
				if (!executed || _cancellationToken.IsCancellationRequested)
				{
					_cpuTicksAggregator.MarkCpuMetricsUnavailable();
				}

				if (cpuMeasurement != null)
				{
					try
					{
						// The measurement is disposed before its CpuTicks are read; any exception
						// here is logged and marks metrics unavailable instead of replacing the
						// command's response.
						cpuMeasurement.Dispose();
						if (executed && !_cancellationToken.IsCancellationRequested)
						{
							// The sample is added even when it carries no tick value; that case
							// only produces a warning.
							_cpuTicksAggregator.AddExecutionSample(cpuMeasurement.CpuTicks);
							if (cpuMeasurement.CpuTicks?.Value == null)
							{
								_logger?.Warn($"[CpuProbe] Measurement returned no CPU ticks for {commandName}.");
							}
						}
					}
					catch (Exception ex)
					{
						_logger?.Warn($"[CpuProbe] Unable to complete measurement for {commandName}.", ex);
						_cpuTicksAggregator.MarkCpuMetricsUnavailable();
					}
				}
			}
		}

		public TestExecutionMetrics GetExecutionMetrics()
		{
			return CompleteExecutionMetrics();
		}

		IWebDriverSession CreateMonitorTestSession()
		{
			return _monitorTestSessionFactory.Create();
		}

		IWebDriverSession BeginSessionOnNewSessionCommand(WdcInterfaces.IWebDriverCommand command)
		{
			IWebDriverSession session = null;
			if (command is WdcInterfaces.INewSessionCommand)
			{
				session = CreateMonitorTestSession();
			}
			return session;
		}

		/// <summary>
		/// Idempotent: only the first call checks cancellation and calls Complete on the
		/// aggregator, so a cancellation after that has no effect on the returned metrics.
		/// </summary>
		TestExecutionMetrics CompleteExecutionMetrics()
		{
			if (_executionMetrics != null)
			{
				return _executionMetrics;
			}

			if (_cancellationToken.IsCancellationRequested)
			{
				_cpuTicksAggregator.MarkCpuMetricsUnavailable();
			}

			_executionMetrics = _cpuTicksAggregator.Complete();
			return _executionMetrics;
		}

		#region IDisposable Support
		bool disposedValue = false;

		/// <summary>
		/// With disposing false, as from the finalizer, the session is left alone; disposedValue
		/// makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					if (_session != null)
					{
						_session.Dispose();
						_session = null;
					}
				}
				disposedValue = true;
			}
		}

		~CommandExecutorSession()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
