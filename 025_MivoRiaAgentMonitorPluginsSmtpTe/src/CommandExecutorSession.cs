#region Using Directives

using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;

using System;
using System.Threading;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
	/// <summary>
	/// Class represents a test session that simply handles validation.
	/// </summary>
	internal class CommandExecutorSession : ICommandExecutorSession, IDisposable, ICommandExecutorSessionTemporary
	{
		#region Member Fields

		private CancellationToken _cancellationToken;
		private MonitorContext _context;
		private MonitorTestSession _session;
		private bool disposedValue;

		#endregion Member Fields

		#region Constructor

		/// <summary>
		/// Constructs a new instance of class
		///  <see cref="CommandExecutorSession"/>.
		/// </summary>
		/// <param name="context">Context services provider.</param>
		/// <param name="cancellationToken">Cancellation token reference class instance.</param>
		public CommandExecutorSession(MonitorContext context, CancellationToken cancellationToken)
		{
			_cancellationToken = cancellationToken;
			_context = context;
		}

		#endregion Constructor

		#region ICommandExecutorSessionTemporary Members

		/// <inheritdoc/>
		IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
		{
			// The session is created and initialized only on the first call. Later calls return
			// the same instance and ignore the capabilities passed in.
			if (_session == null)
			{
				_session = CreateMonitorTestSession();
				_session.Initialize(desiredCapabilities);
			}

			return _session;
		}

		/// <summary>
		/// Ends command execution session.
		/// </summary>
		public Domain.Entities.ITestResults EndSession()
		{
			// This needs an open session. Results are read before the session is disposed on the
			// next lines.
			var results = _session.EndSession();

			// test session complete and shut down simulated driver
			_session.Dispose();
			// Clearing the field lets the next BeginSession or New Session command create a fresh
			// session. It also keeps Dispose from disposing this one a second time.
			_session = null;

			return results;
		}

		#endregion ICommandExecutorSessionTemporary Members

		#region ICommandExecutorSession Members

		/// <inheritdoc/>
		public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			/*
			 * Special case for synchronous-only implementations where a
			 * 'New Session' command might not always necessarily be
			 * first in a request.
			 */
			if (_session == null)
			{
				// Only a New Session command creates a session here. It is not initialized with
				// capabilities, and any other command leaves the field null.
				_session = BeginSessionOnNewSessionCommand(command);
			}

			// Without a session, only commands implementing IStatusCommand go on to run, with a
			// null session. Every other command is rejected. The check matches the interface by
			// full name through reflection.
			if ((_session == null) && (command.GetType().GetInterface(typeof(IStatusCommand).FullName) == null))
			{
				throw new InvalidSessionIdException("Mivoria Simple Mail Transfer Protocol (SMTP) Test Monitor", Sdk.DataTypes.WebDriverSessionId.InvalidId);
			}

			return command.Execute(_session);
		}

		#endregion ICommandExecutorSession Members

		#region IDisposable Members

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// We are in the process of disposal
					if (_session != null)
					{
						// Let session dispose itself when session ends
						_session.Dispose();
						_session = null;
					}
				}

				// The flag is set on the finalizer path too, so any later call does nothing.
				disposedValue = true;
			}
		}

		~CommandExecutorSession()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(false);
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			// After explicit disposal the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable Members

		#region Helper Methods

		private MonitorTestSession CreateMonitorTestSession()
		{
			return new MonitorTestSession(_context);
		}

		private MonitorTestSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
		{
			MonitorTestSession session = null;

			if (command is INewSessionCommand)
			{
				session = CreateMonitorTestSession();
			}

			return session;
		}

		#endregion Helper Methods
	}
}
