/*
 * Wraps one SNO test session behind the WebDriver command interface and records the CPU cost of
 * each command. The test session is created lazily through the factory, either by BeginSession or
 * by the first new-session command. EndSession or Dispose disposes it and clears it. Ordinary
 * commands run between a CPU probe capture and its disposal, and each sample or failure is
 * reported to the shared aggregator. Session and status commands skip measurement. Execution
 * metrics are completed once from that aggregator, on EndSession or GetExecutionMetrics, and the
 * same result is returned afterwards.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    class SnoCommandExecutorSession : ICommandExecutorSession, IDisposable, ICommandExecutorSessionTemporary, ITestExecutionMetricsProvider
    {
        private readonly IMonitorTestSessionFactory<SnoMonitorContext> _snoMonitorTestSessionFactory;
        private readonly ICpuProbe _cpuProbe;
        private readonly ITestRunCpuTicksAggregator _cpuTicksAggregator;
        private readonly ILog _logger;
        private CancellationToken _cancellationToken;
        private SnoMonitorContext _context;
        private IWebDriverSession? _session;
        /// <summary>
        /// Holds the cached result of the aggregator's Complete; once it is set, the aggregator is
        /// not completed again.
        /// </summary>
        private TestExecutionMetrics? _executionMetrics;
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        public SnoCommandExecutorSession(SnoMonitorContext context, IMonitorTestSessionFactory<SnoMonitorContext> snoMonitorTestSessionFactory, CancellationToken cancellationToken,
            ICpuProbe cpuProbe, ITestRunCpuTicksAggregator cpuTicksAggregator)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));

            _cancellationToken = cancellationToken;
            _snoMonitorTestSessionFactory = snoMonitorTestSessionFactory;
            _cpuProbe = cpuProbe ?? throw new ArgumentNullException(nameof(cpuProbe));
            _cpuTicksAggregator = cpuTicksAggregator ?? throw new ArgumentNullException(nameof(cpuTicksAggregator));
            // The logger stays null when the context has no logger services, so every log call
            // below goes through the null-conditional operator.
            _logger = _context.LoggerServices?.GetLogger(typeof(SnoCommandExecutorSession));
        }

        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
        {
            // Only the first call creates and initializes a session. Later calls return the
            // existing one, and their capabilities are not applied.
            if (_session == null)
            {
                _session = CreateMonitorTestSession();
                _session.Initialize(desiredCapabilities);
            }
            return _session;
        }

        public ITestResults EndSession()
        {
            // The finally block runs even when the session's EndSession throws, so metrics are
            // completed and the session is disposed on either path. Clearing the field lets a
            // later new-session command start a fresh session.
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

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            // Without a session, a session is created here only for a new-session command; for any
            // other command the helper returns null.
            if (_session == null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }
            // A status command may still run with a null session; every other command without a
            // session is rejected.
            if ((_session == null) && !(command is IStatusCommand))
            {
                throw new InvalidSessionIdException("Mivoria Single Object (SNO) Test Monitor", Sdk.DataTypes.WebDriverSessionId.InvalidId);
            }
            // Session lifecycle and status commands run without CPU measurement and add nothing to
            // the aggregator.
            if (command is INewSessionCommand || command is IDeleteSessionCommand || command is IStatusCommand)
            {
                return command.Execute(_session);
            }

            // Label for log messages, made of this class's name, a dot and the command's type
            // name.
            var measuredCommand = $"{GetType().Name}.{command.GetType().Name}";
            CpuMeasurement? cpuMeasurement = null;
            bool commandExecutedSuccessfully = false;
            // A null capture or a probe exception marks CPU metrics unavailable, but the command
            // still runs.
            try
            {
                cpuMeasurement = _cpuProbe.Capture(new CpuProbeContext());
                if (cpuMeasurement is null)
                {
                    _cpuTicksAggregator.MarkCpuMetricsUnavailable();
                }
            }
            catch (Exception ex)
            {
                _logger?.Warn($"[CpuProbe] Unable to start measurement for {measuredCommand}.", ex);
                _cpuTicksAggregator.MarkCpuMetricsUnavailable();
            }

            try
            {
                var response = command.Execute(_session);
                commandExecutedSuccessfully = true;
                return response;
            }
            finally
            {
                // A thrown command or a cancelled test marks CPU metrics unavailable; the
                // command's exception itself still propagates after this block.
                if (!commandExecutedSuccessfully || _cancellationToken.IsCancellationRequested)
                {
                    _cpuTicksAggregator.MarkCpuMetricsUnavailable();
                }

                if (cpuMeasurement is not null)
                {
                    // The measurement is disposed before CpuTicks is read, and its sample is added
                    // only for a successful, uncancelled command. A sample whose tick value is
                    // null is still added and is only logged. Errors here are logged and
                    // swallowed, so they never replace the command's response or exception.
                    try
                    {
                        cpuMeasurement.Dispose();
                        if (commandExecutedSuccessfully && !_cancellationToken.IsCancellationRequested)
                        {
                            _cpuTicksAggregator.AddExecutionSample(cpuMeasurement.CpuTicks);
                            if (cpuMeasurement.CpuTicks?.Value is null)
                            {
                                _logger?.Warn($"[CpuProbe] Measurement returned no CPU ticks for {measuredCommand}.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.Warn($"[CpuProbe] Unable to complete measurement for {measuredCommand}.", ex);
                        _cpuTicksAggregator.MarkCpuMetricsUnavailable();
                    }
                }
            }
        }

        public TestExecutionMetrics GetExecutionMetrics()
        {
            return CompleteExecutionMetrics();
        }

        /// <summary>
        /// Guarded by disposedValue so repeated calls do nothing. The session is disposed only on
        /// the explicit Dispose path, not from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    if (_session != null)
                    {
                        _session.Dispose();
                        _session = null;
                    }
                }

                disposedValue = true;
            }
        }

        ~SnoCommandExecutorSession()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Returns a new, not yet initialized session for a new-session command and null for any
        /// other command.
        /// </summary>
        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession newSession = null;
            if (command is INewSessionCommand)
            {
                newSession = CreateMonitorTestSession();
            }
            return newSession;
        }

        private IWebDriverSession CreateMonitorTestSession()
        {
            return _snoMonitorTestSessionFactory.Create(_context, _cancellationToken);
        }

        /// <summary>
        /// Cancellation is checked only on the first call; once _executionMetrics is set, later
        /// cancellation does not change the returned result.
        /// </summary>
        private TestExecutionMetrics CompleteExecutionMetrics()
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
    }
}
