/*
 * Runs WebDriver-style commands against an SMTP test session that is created lazily, and wraps
 * each ordinary command in a CPU measurement. ExecuteCommand creates the session only when the
 * first command without a session is a new-session command. Status, new-session and delete-session
 * commands run without measurement. For other commands, a probe capture starts before execution.
 * Afterwards its ticks go to the shared aggregator, unless execution threw or cancellation was
 * requested; in those cases the aggregator is marked unavailable instead. EndSession and
 * GetExecutionMetrics both complete the aggregator once and cache the result, so later calls
 * return the same metrics.
 */
using MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Threading;

#nullable disable

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    internal class CommandExecutorSession
        : ICommandExecutorSession, IDisposable, ICommandExecutorSessionTemporary, ITestExecutionMetricsProvider
    {
        private readonly IMonitorTestSessionFactory _monitorTestSessionFactory;
        private readonly CancellationToken _cancellationToken;
        private TestExecutionMetrics _executionMetrics;
        private readonly ICpuProbe _cpuProbe;
        private readonly ITestRunCpuTicksAggregator _cpuTicksAggregator;
        private readonly ILog _logger;

        /// <summary>
        /// Null until a session starts through BeginSession or a new-session command, and set back
        /// to null by EndSession and Dispose.
        /// </summary>
        IWebDriverSession _session = default;

        public CommandExecutorSession(IMonitorTestSessionFactory monitorTestSessionFactory,
            CancellationToken cancellationToken,
            ICpuProbe cpuProbe,
            ITestRunCpuTicksAggregator cpuTicksAggregator,
            ILoggerServices loggerServices)
        {
            _monitorTestSessionFactory = monitorTestSessionFactory;
            _cancellationToken = cancellationToken;
            // The probe and aggregator are required and checked here, but the factory is not
            // checked. A null logger service leaves _logger null, which each logging call guards
            // with the null-conditional operator.
            _cpuProbe = cpuProbe ?? throw new ArgumentNullException(nameof(cpuProbe));
            _cpuTicksAggregator = cpuTicksAggregator ?? throw new ArgumentNullException(nameof(cpuTicksAggregator));
            _logger = loggerServices?.GetLogger(typeof(CommandExecutorSession));
        }

        /// <summary>
        /// If a session is already open it is returned as is, so desiredCapabilities only take
        /// effect on the call that creates the session.
        /// </summary>
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
        {
            if (_session is null)
            {
                _session = CreateMonitorTestSession();
                _session.Initialize(desiredCapabilities);
            }

            return _session;
        }

        /// <summary>
        /// Metrics are completed in the finally block even when the session's EndSession throws.
        /// The session is then disposed and cleared, so a later new-session command starts a fresh
        /// one.
        /// </summary>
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
                _session = default;
            }
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command is null)
                throw new ArgumentNullException(nameof(command));

            // With no session, only a new-session command creates one; any other command leaves
            // _session null.
            if (_session is null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }

            // A status command may run with a null session, but every other command without a
            // session fails here. For example, a first command that is neither new-session nor
            // status finds _session null and throws InvalidSessionIdException.
            if (_session is null && command is not IStatusCommand)
            {
                throw new InvalidSessionIdException(MonitorPlugin.MonitorName,
                    WebDriverSessionId.InvalidId);
            }

            // Lifecycle and status commands bypass CPU measurement, so they never add samples or
            // mark metrics unavailable.
            if (command is INewSessionCommand or IDeleteSessionCommand or IStatusCommand)
            {
                return command.Execute(_session);
            }

            // Combines this type's name with the command's type name and is used only in log
            // messages.
            var metricName = $"{GetType().Name}.{command.GetType().Name}";

            CpuMeasurement cpuMeasurement = null;
            var cpuMetricsEnabled = false;

            try
            {
                // A capture that throws or returns null marks CPU metrics unavailable, but the
                // command still runs. With cpuMeasurement null, no sample is recorded.
                cpuMeasurement = _cpuProbe.Capture(new CpuProbeContext());

                if (cpuMeasurement is null)
                {
                    _cpuTicksAggregator.MarkCpuMetricsUnavailable();
                }
            }
            catch (Exception ex)
            {
                _logger?.Warn($"[CpuProbe] Unable to start measurement for {metricName}.", ex);
                _cpuTicksAggregator.MarkCpuMetricsUnavailable();
            }

            try
            {
                var commandResponse = command.Execute(_session);
                // Set only after Execute returns, so an exception from the command leaves it false
                // and the finally block marks metrics unavailable.
                cpuMetricsEnabled = true;
                return commandResponse;
            }
            finally
            {
                // Cancellation requested at any point before this check also invalidates the
                // metrics for the run.
                if (!cpuMetricsEnabled || _cancellationToken.IsCancellationRequested)
                {
                    _cpuTicksAggregator.MarkCpuMetricsUnavailable();
                }

                if (cpuMeasurement is not null)
                {
                    try
                    {
                        // The measurement is disposed before CpuTicks is read. A sample is added
                        // only when the command succeeded and no cancellation was requested.
                        cpuMeasurement.Dispose();

                        if (cpuMetricsEnabled && !_cancellationToken.IsCancellationRequested)
                        {
                            _cpuTicksAggregator.AddExecutionSample(cpuMeasurement.CpuTicks);

                            // A sample whose ticks are null has still been passed to the
                            // aggregator; this branch only logs it.
                            if (cpuMeasurement.CpuTicks?.Value == null)
                            {
                                _logger?.Warn($"[CpuProbe] Measurement returned no CPU ticks for {metricName}.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.Warn($"[CpuProbe] Unable to complete measurement for {metricName}.", ex);
                        _cpuTicksAggregator.MarkCpuMetricsUnavailable();
                    }
                }
            }
        }

        /// <summary>
        /// Completes the aggregator on the first call and returns the cached result afterwards.
        /// </summary>
        public TestExecutionMetrics GetExecutionMetrics()
        {
            return CompleteExecutionMetrics();
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only the session is released here, not the probe or the aggregator. The finalizer path
        /// passes false and so leaves the session alone.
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

        private IWebDriverSession CreateMonitorTestSession()
        {
            return _monitorTestSessionFactory.Create();
        }

        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession session = null;

            if (command is INewSessionCommand)
            {
                session = CreateMonitorTestSession();
            }

            return session;
        }

        /// <summary>
        /// Complete runs at most once per instance. If cancellation has been requested by then,
        /// metrics are marked unavailable before completing.
        /// </summary>
        private TestExecutionMetrics CompleteExecutionMetrics()
        {
            if (_executionMetrics is not null)
                return _executionMetrics;

            if (_cancellationToken.IsCancellationRequested)
            {
                _cpuTicksAggregator.MarkCpuMetricsUnavailable();
            }

            _executionMetrics = _cpuTicksAggregator.Complete();
            return _executionMetrics;
        }
    }
}
