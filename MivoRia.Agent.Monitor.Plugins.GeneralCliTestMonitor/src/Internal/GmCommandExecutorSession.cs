// Make sure the compiler doesn't complain about missing Xml comments and CLS compliance
#pragma warning disable 1591, 3021

using System;
using System.Threading;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    /// <summary>
    /// Creates the test session lazily from a new-session command and routes every command to it;
    /// EndSession, GetExecutionMetrics and Dispose all act on that same session.
    /// </summary>
    internal class GmCommandExecutorSession : ICommandExecutorSession, ITestExecutionMetricsProvider
    {
        #region Fields
        private readonly IGeneralMonitorTestSessionFactory _monitorTestSessionFactory;
        private IWebDriverSession _session = null!;
        #endregion

        #region Constructors
        public GmCommandExecutorSession(IGeneralMonitorTestSessionFactory testSessionFactory)
        {
            _monitorTestSessionFactory = testSessionFactory ?? throw new ArgumentNullException(nameof(testSessionFactory));
        }
        #endregion

        #region ICommandExecutorSession Implementation
        [Obsolete("BeginSession is deprecated, please use ExecuteCommand instead.", false)]
        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public ITestResults EndSession()
        {
            // Works only after a new-session command has created the session.
            return _session.EndSession();
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            // Only an INewSessionCommand creates the session. Any other command that arrives first
            // gets null from BeginTestSession, runs against no session, and creation is tried
            // again on the next command.
            if (_session == null)
                _session = BeginTestSession(command);

            return command.Execute(_session);
        }

        public TestExecutionMetrics? GetExecutionMetrics()
        {
            // Falls back to metrics without CPU ticks when there is no session, when the session
            // provides no metrics, or when it returns null.
            return (_session as ITestExecutionMetricsProvider)?.GetExecutionMetrics() ?? TestExecutionMetrics.Create(null);
        }

        public void Dispose()
        {
            _session?.Dispose();
            // Clearing the field lets a later new-session command start a fresh session after
            // disposal.
            _session = null!;
        }
        #endregion
        #region Private methods
        private IWebDriverSession BeginTestSession(IWebDriverCommand command)
        {
            return command is not INewSessionCommand
                ? null!
                : _monitorTestSessionFactory.Create();
        }
        #endregion
    }
}
