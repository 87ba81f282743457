/*
 * Runs the stages of an SSH probe against a client built from the supplied connection type:
 * opening the connection, exchanging keys, authenticating, running a command and disconnecting.
 * Timings and outcomes are recorded in one SshMetrics object shared with the caller. Each stage
 * method catches every exception, logs it at Info level and writes an error code into that metric
 * instead of rethrowing, so callers read currentMetric.ErrorCode rather than catching. The class
 * keeps no record of which stages have run, so the caller decides the order. A later failure
 * overwrites any error code an earlier stage wrote.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Renci.SshNet.Common;
using System.Net.Sockets;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Adapter;

internal class SshClientAdapter : ISshClientAdapter, IDisposable
{
    private readonly ILog _logger;
    private readonly SshMonitorTestSessionPolicy _sshPolicy;

    private ISshClient _sshClient;
    private ISshCommandFactory _sshCommandFactory;
    private ISshNetFactory _sshDotNetFactory;
    private ITimingProvider _timingProvider;

    /// <summary>
    /// The caller's metric, changed in place by every stage; apart from logging, it is the
    /// adapter's only output.
    /// </summary>
    protected SshMetrics currentMetric;

    public SshClientAdapter(
        ILog logger,
        ITimingProvider timingProvider,
        SshMetrics sshMetric,
        ISshConnectionType connectionType,
        SshMonitorTestSessionPolicy sshPolicy,
        ISshNetFactory sshDotNetFactory,
        ISshCommandFactory sshCommandFactory
    )
    {
        _logger = logger;
        _sshCommandFactory = sshCommandFactory;
        _sshDotNetFactory = sshDotNetFactory;
        _sshPolicy = sshPolicy;
        _timingProvider = timingProvider;
        currentMetric = sshMetric;

        // If the factory or GetConnection throws, the error is recorded and _sshClient stays null.
        // A later stage that calls the client directly then raises a null reference, which its
        // general catch reports as unknown-internal-failure, and Dispose skips the disconnect.
        try
        {
            _sshClient = _sshDotNetFactory.Create(connectionType.GetConnection());
        }
        catch (Exception ex)
        {
            _logger.Info("SshClientAdapter.SshClientAdapter", ex);
            currentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
        }
    }

    public void Authenticate()
    {
        try
        {
            // The timestamps bracket only the client call. If Authenticate throws,
            // AuthenticationTiming is never assigned, so a failed login leaves no timing.
            var beginTimestamp = _timingProvider.GetTimestamp();

            _sshClient.Authenticate();

            currentMetric.AuthenticationTiming = new TimeFrame(beginTimestamp, _timingProvider.GetTimestamp());
        }
        catch (ArgumentOutOfRangeException ex)
        {
            // An ArgumentOutOfRangeException is reported with the same code as a rejected login.
            _logger.Info("SshClientAdapter.Authenticate", ex);
            currentMetric.ErrorCode = "cp-ssh.results.error.authentication-failed";
        }
        catch (SocketException ex)
        {
            _logger.Info("SshClientAdapter.Authenticate", ex);
            currentMetric.ErrorCode = "common.results.error.other-socket-failure";
        }
        catch (SshAuthenticationException ex)
        {
            _logger.Info("SshClientAdapter.Authenticate", ex);
            currentMetric.ErrorCode = "cp-ssh.results.error.authentication-failed";
        }
        catch (SshConnectionException ex)
        {
            _logger.Info("SshClientAdapter.Authenticate", ex);
            currentMetric.ErrorCode = "cp-ssh.results.error.connection-to-server-lost";
        }
        catch (SshOperationTimeoutException ex)
        {
            _logger.Info("SshClientAdapter.Authenticate", ex);
            currentMetric.ErrorCode = "cp-ssh.results.error.authentication-timed-out";
        }
        catch (SshException ex)
        {
            //no specific exceptions exist for various failure conditions so have to hard-code these checks.
            _logger.Info("SshClientAdapter.Authenticate", ex);

            // The more specific SSH.NET exceptions derive from SshException and are caught above,
            // so only other SSH failures reach this block. A message exactly equal to
            // PasswordExpired, compared ignoring case, maps to password-expired; any other message
            // maps to authentication-failed.
            if (ex.Message.Equals("PasswordExpired", StringComparison.InvariantCultureIgnoreCase))
            {
                currentMetric.ErrorCode = "cp-ssh.results.error.password-expired";
            }
            else
            {
                currentMetric.ErrorCode = "cp-ssh.results.error.authentication-failed";
            }
        }
        catch (Exception ex)
        {
            _logger.Info("SshClientAdapter.Authenticate", ex);
            currentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
        }
    }

    public void Disconnect()
    {
        try
        {
            // A failed disconnect is recorded as unknown-internal-failure, replacing any code an
            // earlier stage set.
            _sshClient.Disconnect();
        }
        catch (Exception ex)
        {
            _logger.Info("SshClientAdapter.Disconnect", ex);
            currentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
        }
    }

    public void ExchangeKeys()
    {
        try
        {
            var beginTimestamp = _timingProvider.GetTimestamp();

            // The value returned by the key exchange is stored as the host fingerprint before the
            // timing is built. If the exchange throws, neither the fingerprint nor the timing is
            // set.
            currentMetric.HostFingerprint = _sshClient.ExchangeKeys();

            currentMetric.KeyExchangeTiming = new TimeFrame(beginTimestamp, _timingProvider.GetTimestamp());
        }
        catch (SshConnectionException ex) //connection lost
        {
            currentMetric.ErrorCode = "cp-ssh.results.error.connection-to-server-lost";
            _logger.Info("SshClientAdapter.ExchangeKeys", ex);
        }
        catch (SshOperationTimeoutException ex) //timeout
        {
            currentMetric.ErrorCode = "cp-ssh.results.error.key-exchange-timed-out";
            _logger.Info("SshClientAdapter.ExchangeKeys", ex);
        }
        catch (Exception ex) //unknown
        {
            currentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
            _logger.Info("SshClientAdapter.ExchangeKeys", ex);
        }
    }

    public void ExecuteCommand(string commandText)
    {
        try
        {
            // A new command wrapper is built for each call from the shared client and policy, and
            // it writes its own results into currentMetric. Exceptions from building or running it
            // are mapped below, with lost connections and timeouts kept apart from other SSH
            // errors.
            var sshCommand = _sshCommandFactory.Create(commandText, _sshClient, _sshPolicy);

            sshCommand.ExecuteSshCommand(currentMetric);
        }
        catch (SshConnectionException ex) //connection lost
        {
            currentMetric.ErrorCode = "cp-ssh.results.error.connection-to-server-lost";
            _logger.Info("SshClientAdapter.ExecuteCommand", ex);
        }
        catch (SshOperationTimeoutException ex) //timeout
        {
            currentMetric.ErrorCode = "cp-ssh.results.error.command-execution-timeout";
            _logger.Info("SshClientAdapter.ExecuteCommand", ex);
        }
        catch (SshException ex)
        {
            currentMetric.ErrorCode = "cp-ssh.results.error.command-execution-failure";
            _logger.Info("SshClientAdapter.ExecuteCommand", ex);
        }
        catch (Exception ex)
        {
            currentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
            _logger.Info("SshClientAdapter.ExecuteCommand", ex);
        }
    }

    public void OpenConnection()
    {
        try
        {
            // Connect time is measured around OpenConnection alone. Server-capability, socket,
            // connection and timeout errors each get their own code; anything else becomes
            // unknown-internal-failure.
            var beginTimestamp = _timingProvider.GetTimestamp();

            _sshClient.OpenConnection();

            currentMetric.ConnectTiming = new TimeFrame(beginTimestamp, _timingProvider.GetTimestamp());
        }
        catch (NetConfServerException ex)
        {
            _logger.Info("SshClientAdapter.OpenConnection", ex);
            currentMetric.ErrorCode = "cp-ssh.results.error.server-capabilities-problem";
        }
        catch (SocketException ex)
        {
            _logger.Info("SshClientAdapter.OpenConnection", ex);
            currentMetric.ErrorCode = "common.results.error.other-socket-failure";
        }
        catch (SshConnectionException ex)
        {
            _logger.Info("SshClientAdapter.OpenConnection", ex);
            currentMetric.ErrorCode = "cp-ssh.results.error.connection-failure";
        }
        catch (SshOperationTimeoutException ex)
        {
            _logger.Info("SshClientAdapter.OpenConnection", ex);
            currentMetric.ErrorCode = "common.results.error.connect-timeout";
        }
        catch (Exception ex)
        {
            _logger.Info("SshClientAdapter.OpenConnection", ex);
            currentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
        }
    }

    public void Dispose()
    {
        try
        {
            // Dispose only disconnects, and only when the client was created; a failure here still
            // overwrites the metric's error code.
            if (_sshClient != null)
            {
                _sshClient.Disconnect();
            }
        }
        catch (Exception ex)
        {
            _logger.Info("SshClientAdapter.Dispose", ex);
            currentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
        }
    }
}
