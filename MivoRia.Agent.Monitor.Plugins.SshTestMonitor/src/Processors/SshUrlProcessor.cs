/*
 * Runs one SSH check against a URL and returns its metrics, turning each failure into an error
 * code on the result instead of an exception. Process validates the session policy, resolves the
 * host, then gets an adapter from the client factory and walks it through connect, key exchange,
 * authentication and an optional command. The same SshMetrics object is filled by host resolution,
 * handed to the adapter factory and checked for ErrorCode between steps, so a stage that sets an
 * error stops the rest. Cancellation between stages is mapped to a connect or command timeout
 * depending on how far the run got.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using RequestPostData = MivoRia.Agent.Monitor.Domain.DataTypes.RequestPostData;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Processors
{
    internal class SshUrlProcessor : ISshUrlProcessor
    {
        private readonly ILog                          _logger;
        private readonly ISshClientAdapterFactory       _sshClientFactory;
        private readonly SshMonitorContext             _sshMonitorContext;
        private readonly ITimingProvider                _timingProvider;

        /// <summary>
        /// Marker messages for SshTimeoutException; Process looks for ConnectionTimeout in the
        /// message to pick the error code, and anything else counts as a command timeout.
        /// </summary>
        private readonly string ConnectionTimeout = "ConnectionTimeout";
        private readonly string CommandTimeout    = "CommandTimeout";

        public SshUrlProcessor(SshMonitorContext sshMonitorContext, ISshClientAdapterFactory sshClientFactory)
        {
            _logger           = sshMonitorContext.LoggerServices.GetLogger(GetType());
            _sshClientFactory = sshClientFactory;
            _sshMonitorContext = sshMonitorContext;
            _timingProvider    = sshMonitorContext.TimingProvider;
        }

        public SshMetrics Process(Uri url, SshMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            var result = SshMetrics.Create();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Throws ValidationException whose message is the error code, before any network
                // work starts.
                ValidateSshTestSessionPolicy(sessionPolicy);
                
                // Resolution reports failure through result.ErrorCode rather than throwing, so the
                // check below returns a result that still holds host name, URL and port.
                SafeTimedResolveHost(url, result, sessionPolicy);
                if(!string.IsNullOrEmpty(result.ErrorCode))
                {
                    return result;
                }
                cancellationToken.ThrowIfCancellationRequested();

                // Disposal of the adapter follows the Disconnect in ProcessSshRequest's finally
                // block.
                using (var sshClient = _sshClientFactory.Create(_logger, result, sessionPolicy))
                {
                    ProcessSshRequest(result, sshClient, sessionPolicy, cancellationToken);
                }

            }
            catch (SshTimeoutException stex)
            {
                // Cancellation seen after connect or key exchange yields connect-timeout; after
                // authentication or the command it yields too-much-time.
                if (stex.Message.Contains(ConnectionTimeout))
                {
                    result.ErrorCode = "common.results.error.connect-timeout";
                    _logger.Info($"{nameof(SshUrlProcessor)}.{nameof(Process)}", stex);
                    
                }
                else
                {
                    result.ErrorCode = "common.results.error.other.too-much-time";
                    _logger.Info($"{nameof(SshUrlProcessor)}.{nameof(Process)}", stex);
                }
            }
            catch (OperationCanceledException oce)
            {
                // Reached from the ThrowIfCancellationRequested calls before any connection work,
                // so it is reported as a connect timeout.
                result.ErrorCode = "common.results.error.connect-timeout";
                _logger.Info($"{nameof(SshUrlProcessor)}.{nameof(Process)}", oce);
            }
            catch (ValidationException vex)
            {
                // Validation messages are already error codes such as
                // cp-ssh.results.error.invalid-user-name.
                result.ErrorCode = vex.Message;
                _logger.Info($"{nameof(SshUrlProcessor)}.{nameof(Process)}", vex);
            }
            catch (Exception exception)
            {
                // Any other exception, including those not caught during host resolution, ends
                // here.
                result.ErrorCode = "common.results.error.unknown-internal-failure";
                _logger.Info($"{nameof(Process)} - internal error!{Environment.NewLine}{exception}");
            }

            return result;
        }

        private void ValidateCommand(SshMonitorTestSessionPolicy sessionPolicy)
        {
            // Command is optional
            if (RequestPostData.Invalid == sessionPolicy.RequestPostData)
            {
                return;
            }

            // Length is measured in bytes of the policy encoding, not characters: with UTF-8 the
            // command "é" counts as 2 bytes, so a limit of 1 rejects it.
            if (sessionPolicy.EncodingType.GetByteCount(sessionPolicy.RequestPostData.ToString().ToCharArray()) > sessionPolicy.MaximumAllowedCommandLength)
            {
                throw new ValidationException("cp-ssh.results.error.command-too-long");
            }
        }

        private void ValidatePassword(TestPassword password)
        {
            if (TestPassword.Invalid == password)
            {
                throw new ValidationException("cp-ssh.results.error.invalid-password");
            }
        }

        /// <summary>
        /// The order decides which error is reported: user name is checked first, then password,
        /// then command length.
        /// </summary>
        private void ValidateSshTestSessionPolicy(SshMonitorTestSessionPolicy sessionPolicy)
        {
            ValidateUserName(sessionPolicy.UserName);
            ValidatePassword(sessionPolicy.Password);
            ValidateCommand(sessionPolicy);
        }

        private void ValidateUserName(TestUserName userName)
        {
            if (TestUserName.Invalid == userName)
            {
                throw new ValidationException("cp-ssh.results.error.invalid-user-name");
            }
        }

        private void ProcessSshRequest(SshMetrics result,
                                       ISshClientAdapter sshClient,
                                       SshMonitorTestSessionPolicy sessionPolicy,
                                       CancellationToken cancellationToken)
        {
            try
            {
                // After each step a signalled token becomes SshTimeoutException and a recorded
                // ErrorCode ends the sequence early; the finally block still disconnects.
                sshClient.OpenConnection();

                if (cancellationToken.IsCancellationRequested)
                {
                    throw new SshTimeoutException(ConnectionTimeout);
                }

                if(!string.IsNullOrEmpty(result.ErrorCode))
                {
                    return;
                }

                sshClient.ExchangeKeys();

                if (cancellationToken.IsCancellationRequested)
                {
                    throw new SshTimeoutException(ConnectionTimeout);
                }

                if(!string.IsNullOrEmpty(result.ErrorCode))
                {
                    return;
                }

                sshClient.Authenticate();

                if (cancellationToken.IsCancellationRequested)
                {
                    throw new SshTimeoutException(CommandTimeout);
                }

                // With no command in the policy the run ends after authentication, measuring only
                // connect, key exchange and login.
                var hasCommandText = RequestPostData.Invalid != sessionPolicy.RequestPostData;
                if(!string.IsNullOrEmpty(result.ErrorCode) || !hasCommandText)
                {
                    return;
                }

                var commandText = sessionPolicy.RequestPostData.ToString();
                sshClient.ExecuteCommand(commandText);

                if (cancellationToken.IsCancellationRequested)
                {
                    throw new SshTimeoutException(CommandTimeout);
                }
            }
            finally
            {
                // Runs on normal completion, early return and exceptions alike, before the
                // caller's using block disposes the adapter.
                sshClient.Disconnect();
            }
        }

        private void SafeTimedResolveHost(Uri url, SshMetrics currentMetric, SshMonitorTestSessionPolicy sshPolicy)
        {
            IPAddress targetIpAddress = null;
            var targetHostName = url.DnsSafeHost;
            try
            {
                currentMetric.HostName = targetHostName;
                currentMetric.Url      = url;
                currentMetric.Port     = url.Port < 1 ? InternetPort.Ssh : new InternetPort(url.Port);

                // A literal address skips DNS, so DnsTiming stays unset for such URLs.
                if (IPAddress.TryParse(targetHostName, out targetIpAddress))
                {
                    currentMetric.Address = targetIpAddress;
                    return;
                }

                // Timing is taken around the resolver call here; only the address in Item2 of the
                // returned pair is used.
                var beginDnsResolutionTime = _timingProvider.GetTimestamp();
                targetIpAddress = _sshMonitorContext.DnsResolverProvider.TimedResolveHost(targetHostName, sshPolicy.DnsAddressSelectionStrategy).Item2;

                currentMetric.Address = targetIpAddress;
                currentMetric.DnsTiming = new TimeFrame(beginDnsResolutionTime, _timingProvider.GetTimestamp());
            }
            catch (ArgumentNullException argumentNullException)
            {
                // ArgumentNullException and ArgumentOutOfRangeException derive from
                // ArgumentException, so they must be caught before it; C# rejects the reverse
                // order.
                currentMetric.ErrorCode = "common.results.error.missing-host-name-or-address";
                _logger.Debug($"{nameof(SshUrlProcessor)}.{nameof(SafeTimedResolveHost)}", argumentNullException);
            }
            catch (ArgumentOutOfRangeException argumentOutOfRangeException)
            {
                currentMetric.ErrorCode = "common.results.error.host-name-too-long";
                _logger.Debug($"{nameof(SshUrlProcessor)}.{nameof(SafeTimedResolveHost)}", argumentOutOfRangeException);
            }
            catch (ArgumentException argumentException)
            {
                currentMetric.ErrorCode = "common.results.error.invalid-host-name";
_logger.Debug($"{nameof(SshUrlProcessor)}.{nameof(SafeTimedResolveHost)}", argumentException);
            }
            catch (SocketException se)
            {
                // Socket errors from the resolver are reported as a DNS failure rather than a
                // connection failure.
                currentMetric.ErrorCode = "common.results.error.dns-resolution-failure";
                _logger.Debug($"{nameof(SshUrlProcessor)}.{nameof(SafeTimedResolveHost)}", se);
            }
        }
    }
}
