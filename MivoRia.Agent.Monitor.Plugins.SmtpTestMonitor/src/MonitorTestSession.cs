/*
 * Performs one SMTP check for a URL. It maps the plugin scheme back to smtp or smtps, resolves the
 * host and opens a TCP connection. It then drives an SmtpClient through pre-HELO, HELO, optional
 * STARTTLS and authentication, and then mail commands or QUIT. DNS, connect and send phases are
 * each timed into CurrentMetric, and failures become error codes instead of being thrown. Each
 * phase runs only if the previous one succeeded. At the end, the target details and SMTP
 * transcripts are written to the metric, and specific error codes are copied to the step.
 */
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

#nullable disable

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    internal class MonitorTestSession : TestSessionBase
    {
        /// <summary>
        /// Maps socket errors with known meanings to result codes; GetExactSocketException turns
        /// any other socket error into unknown-connect-failure.
        /// </summary>
        private static readonly IDictionary<SocketError, string> TemporarySocketSmtpErrorsTable =
            new Dictionary<SocketError, string>()
            {
                { SocketError.TimedOut, "common.results.error.connect-timeout" },
                { SocketError.ConnectionRefused, "common.results.error.server-refused-connection" },
                { SocketError.ConnectionReset, "common.results.error.server-closed-connection" },
            };

        private const string SmtpSchemeId = "smtp";
        private const string SmtpSecureSchemeId = "smtps";
        /// <summary>
        /// Static, so it is set by the first instance constructed and shared by all later ones.
        /// </summary>
        private static ILog _log = default;

        private bool IsSecure { get; set; }

        /// <summary>
        /// True when a user name or a password is configured, so a policy with only one of the two
        /// still triggers AUTH.
        /// </summary>
        private bool HasAuthentication
        {
            get
            {
                return Policy.UserName != TestUserName.Invalid || Policy.Password != TestPassword.Invalid;
            }
        }

        public MonitorTestSession(IMonitorContext context, ILoggerServicesFactory loggerServicesFactory)
            : base(context, loggerServicesFactory)
        {
            if (_log == null)
            {
                _log = context.LoggerServices.GetLogger(GetType());
            }
        }

        public override ITestResults EndSession()
        {
            return base.EndSession();
        }

        /// <summary>
        /// The scheme is recovered before timing starts because that step sets IsSecure and fills
        /// in a missing port, both of which DoGet uses. The step timing covers all of DoGet,
        /// including DNS and connect.
        /// </summary>
        public override void Get(Uri url)
        {
            logger.Info($"----- SMTP Monitor Started ({url})-----");

            var timeFrame = TimeFrame.Invalid;

            var recoveredUri = UriSchemeRecover(url);

            timeFrame = Context.TimingProvider.TimeExecution(() =>
            {
                DoGet(recoveredUri);
            });

            CurrentStep.StepTiming = timeFrame;

            logger.Info("----- SMTP Monitor Ended -----");
        }

        /// <summary>
        /// The catch blocks here handle what escapes the Safe helpers and SmtpClient, such as a
        /// socket failure while getting the stream or sending commands.
        /// </summary>
        private void DoGet(Uri url)
        {
            IPAddress address = null;
            ITcpClient tcpClient = null;
            SmtpClient smtpClient = null;

            try
            {
                AddStepMetric(url);

                address = SafeTimedResolveHost(url.DnsSafeHost);
                // A null address means resolution failed and SafeTimedResolveHost has already set
                // an error code, so the connect and SMTP phases are skipped.
                if (address is not null)
                {
                    tcpClient = SafeCreateAndConnectTcpClient(url.DnsSafeHost, address, new InternetPort(url.Port));

                    if (tcpClient is not null)
                    {
                        // IsSecure was already set by UriSchemeRecover in Get before this runs.
                        smtpClient = new SmtpClient(Policy, url, IsSecure, tcpClient.GetStream(), Context, CurrentMetric, loggerServices);

                        SendSmtpCommands(smtpClient);
                    }
                }
            }
            catch (SocketException socketException)
            {
                GetExactSocketException(socketException);
                logger.Info($"MonitorTestSession.SafeCreateAndConnectTcpClient", socketException);
            }
            catch (Exception exception)
            {
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                logger.Info($"MonitorTestSession.DoGet", exception);
            }
            finally
            {
                // Runs on every path, so the metric records the target even when DNS or connect
                // failed. Address stays null if resolution failed.
                CurrentMetric.Url = url;
                CurrentMetric.HostName = url.DnsSafeHost;
                CurrentMetric.Address = address;
                CurrentMetric.Port = new InternetPort(url.Port);

                // Only specific error codes reach the step; empty codes and the two generic
                // unknown codes stay on the metric only. For example, connect-timeout is copied,
                // while unknown-failure is not.
                if (!(string.IsNullOrWhiteSpace(CurrentMetric.ErrorCode)
                    || CurrentMetric.ErrorCode.Equals("common.results.error.unknown-internal-failure")
                    || CurrentMetric.ErrorCode.Equals("common.results.error.unknown-failure")))
                {
                    CurrentStep.ErrorCode = CurrentMetric.ErrorCode;
                }

                // The TCP client is closed before the SMTP transcripts are read, and the SMTP
                // client's stream is closed separately after that.
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }

                if (smtpClient != null)
                {
                    CurrentMetric.ServerData = smtpClient.ServerData.ToString();
                    CurrentMetric.TransactionData = smtpClient.TransactionData.ToString();

                    if (smtpClient.Stream != null)
                        smtpClient.Stream.Close();
                }
            }
        }

        /// <summary>
        /// Connect timing includes creating and configuring the client. Every failure is caught and
        /// recorded as an error code, so the caller only ever sees a null client.
        /// </summary>
        private ITcpClient SafeCreateAndConnectTcpClient(string hostNameOrAddress, IPAddress address, InternetPort port)
        {
            var endpoint = new IPEndPoint(address, (int)port);
            ITcpClient tcpClient = default;

            CurrentMetric.ConnectTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    tcpClient = Context.SocketsProvider.CreateTcpClient();

                    tcpClient.ReceiveBufferSize = Policy.ReceiveBufferSize;

                    // A positive override applies to both the receive and send timeouts. Zero or a
                    // negative value falls back to the policy's separate receive and send values.
                    if (Policy.TimeoutTimeMSecOverride > 0)
                    {
                        tcpClient.ReceiveTimeout = tcpClient.SendTimeout = Policy.TimeoutTimeMSecOverride;
                    }
                    else
                    {
                        tcpClient.ReceiveTimeout = Policy.ReceiveTimeout;
                        tcpClient.SendTimeout = Policy.SendTimeout;
                    }

                    tcpClient.Connect(endpoint);
                }
                catch (ArgumentOutOfRangeException argumentOutOfRangeException)
                {
                    CurrentMetric.ErrorCode = "common.results.error.unknown-connect-failure";

                    logger.Info($"MonitorTestSession.SafeCreateAndConnectTcpClient", argumentOutOfRangeException);
                }
                catch (SocketException socketException)
                {
                    GetExactSocketException(socketException);

                    logger.Info($"MonitorTestSession.SafeCreateAndConnectTcpClient", socketException);
                }
                catch (Exception exception)
                {
                    CurrentMetric.ErrorCode = "common.results.error.unknown-internal-failure";

                    logger.Info($"MonitorTestSession.SafeCreateAndConnectTcpClient", exception);
                }
                finally
                {
                    // Any client that did not end up connected is disposed and nulled, including
                    // one whose setup threw. A non-null return therefore means a connected client.
                    if (tcpClient?.Connected != true)
                    {
                        DisposeAndReturnNull(ref tcpClient);
                    }
                }
            });

            return tcpClient;
        }

        /// <summary>
        /// Times resolution into DnsTiming and returns null on any failure, mapping the exception
        /// type to an error code.
        /// </summary>
        private IPAddress SafeTimedResolveHost(string hostNameOrAddress)
        {
            IPAddress address = null;

            CurrentMetric.DnsTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    // Only the address element of the returned tuple is kept.
                    address = Context.DnsProvider.TimedResolveHost(hostNameOrAddress,
                        Policy.DnsAddressSelectionStrategy).Item2;
                }
                catch (ArgumentNullException argumentNullException)
                {
                    CurrentMetric.ErrorCode = "common.results.error.missing-host-name-or-address";
                    logger.Debug($"MonitorTestSession.SafeTimedResolveHost", argumentNullException);
                }
                catch (ArgumentOutOfRangeException argumentOutOfRangeException)
                {
                    CurrentMetric.ErrorCode = "common.results.error.host-name-too-long";
                    logger.Debug($"MonitorTestSession.SafeTimedResolveHost", argumentOutOfRangeException);
                }
                catch (ArgumentException argumentException)
                {
                    CurrentMetric.ErrorCode = "common.results.error.invalid-host-name";
                    logger.Debug($"MonitorTestSession.SafeTimedResolveHost", argumentException);
                }
                catch (SocketException socketException)
                {
                    CurrentMetric.ErrorCode = "common.results.error.dns-resolution-failure";
                    logger.Debug($"MonitorTestSession.SafeTimedResolveHost", socketException);
                }
                catch (Exception exception)
                {
                    CurrentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
                    logger.Warn($"MonitorTestSession.SafeTimedResolveHost", exception);
                }
            });

            return address;
        }

        /// <summary>
        /// With no recipients configured, only QUIT is sent and SendTiming is not recorded.
        /// Otherwise MAIL FROM, RCPT TO and DATA run in order, each only if the previous one
        /// returned true, and QUIT follows only when all three succeed.
        /// </summary>
        private void SendMailCommands(SmtpClient smtpClient)
        {
            if (Policy.MailRecipients != null)
            {
                CurrentMetric.SendTiming = Context.TimingProvider.TimeExecution(() =>
                {
                    if (smtpClient.SafeMailSyncCommandMailFrom() &&
                        smtpClient.SafeMailSyncCommandRcptTo() &&
                        smtpClient.SafeMailSyncCommandDataMessage())
                    {
                        smtpClient.SafeMailSyncCommandQuit();
                    }
                });
            }
            else
            {
                smtpClient.SafeMailSyncCommandQuit();
            }
        }

        /// <summary>
        /// Each step runs only if the previous one returned true; STARTTLS is attempted only for
        /// smtps, and AUTH only when credentials are configured. For example, a plain smtp URL with
        /// no credentials goes through pre-HELO, then HELO, then the mail commands.
        /// </summary>
        private void SendSmtpCommands(SmtpClient smtpClient)
        {
            if (smtpClient.SafeMailSyncCommandPreHelo())
            {
                if (smtpClient.SafeMailSyncCommandHelo())
                {
                    if (!IsSecure || smtpClient.SafeMailSyncCommandStartTls())
                    {
                        if (!HasAuthentication || smtpClient.SafeMailSyncCommandAuth())
                        {
                            SendMailCommands(smtpClient);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any scheme other than cp-smtps, including one that is already smtp, is treated as plain
        /// SMTP. A URI with no explicit port reports -1 and gets the policy's default port.
        /// </summary>
        private Uri UriSchemeRecover(Uri url)
        {
            var uriBuilder = new UriBuilder(url);

            switch (uriBuilder.Scheme)
            {
                case "cp-smtps":
                    uriBuilder.Scheme = SmtpSecureSchemeId;
                    IsSecure = true;
                    break;

                case "cp-smtp":
                default:
                    uriBuilder.Scheme = SmtpSchemeId;
                    IsSecure = false;

                    break;
            }

            if (uriBuilder.Port == -1)
            {
                uriBuilder.Port = (int)Policy.DefaultPort;
            }

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Only sets the error code on the current metric; it does not rethrow.
        /// </summary>
        private void GetExactSocketException(SocketException exception)
        {
            if (TemporarySocketSmtpErrorsTable.TryGetValue(exception.SocketErrorCode, out var temporarySocketSmtpError))
            {
                CurrentMetric.ErrorCode = temporarySocketSmtpError;
            }
            else
            {
                CurrentMetric.ErrorCode = "common.results.error.unknown-connect-failure";
            }
        }

        /// <summary>
        /// Disposes the client if present and clears the caller's variable through the ref
        /// parameter.
        /// </summary>
        private static ITcpClient DisposeAndReturnNull(ref ITcpClient tcpClient)
        {
            tcpClient?.Dispose();
            tcpClient = default;
            return default;
        }
    }
}
