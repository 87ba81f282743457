/*
 * Runs one SMTP probe for each Get call and stores its timings, endpoint details and outcome in
 * the current step metric. Get maps the cp- scheme to smtp or smtps, which also sets IsSecure, and
 * then times DoGet. DoGet resolves the host, connects over TCP and runs the SMTP dialogue through
 * an SmtpClient on the connection's stream. The error-safe helpers turn exceptions into error-code
 * strings on CurrentMetric and return null, and DoGet skips every later stage once a stage returns
 * null. DoGet's finally block records the URL, host, address, port and SMTP transcripts whether
 * the probe succeeded or failed.
 */
#region Using Directives

using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
	/// <summary>
	/// Test session that implements the test.
	/// </summary>
	internal class MonitorTestSession : TestSessionBase
	{
		/// <summary>
		/// Static, so every instance shares it: the first session constructed sets the logger, and
		/// later constructors see it non-null and reuse it.
		/// </summary>
		private static ILog _log = null;

		/// <summary>
		/// A Table of temporary socket errors (those that may disappeared on the future)
		/// </summary>
		private static readonly IDictionary<SocketError, string> TemporarySocketSmtpErrorsTable = new Dictionary<SocketError, string>
		{
			{ SocketError.TimedOut, "common.results.error.connect-timeout" },
			{ SocketError.ConnectionRefused, "common.results.error.server-refused-connection" },
			{ SocketError.ConnectionReset, "common.results.error.server-closed-connection" },
		};

		#region Public Properties

		/// <summary>
		/// Set only by UriSchemeRecover. It decides whether SendSmtpCommands issues STARTTLS, and
		/// it is passed to SmtpClient.
		/// </summary>
		private bool IsSecure { get; set; }

		/// <summary>
		/// True when either the user name or the password differs from Invalid, so a single
		/// credential is enough to make AUTH run.
		/// </summary>
		private bool HasAuthentication => (Policy.UserName != TestUserName.Invalid ||
			Policy.Password != TestPassword.Invalid);
		#endregion Public Properties

		#region Constructor

		/// <summary>
		/// Constructs a new instance of class
		///  <see cref="MonitorTestSession"/>.
		/// </summary>
		/// <param name="context">Context services provider.</param>
		public MonitorTestSession(MonitorContext context)
			: base(context)
		{
			if(_log == null)
			{
				_log = context.LoggerServices.GetLogger(GetType());
			}
		}

		#endregion Constructor
		#region Overriden Public Methods

		public override Domain.Entities.ITestResults EndSession()
		{
			return base.EndSession();
		}

		/// <inheritdoc/>
		public override void Get(Uri url)
		{
			Log.Info("------------------------------------- SMTP Monitor Started -----------------------------------");

			// Start measuring time
			var stepTimeFrame = TimeFrame.Invalid;

			// Must run before DoGet, because it sets IsSecure and fills in the default port, and
			// DoGet and SendSmtpCommands read both.
			var recoveredUri = UriSchemeRecover(url);

			// DoGet catches its own exceptions and records them as error codes, so a failed probe
			// still gets a step timing.
			stepTimeFrame = Context.TimingProvider.TimeExecution(delegate { DoGet(recoveredUri); });

			CurrentStep.StepTiming = stepTimeFrame;

			Log.Info("------------------------------------- SMTP Monitor Ended -------------------------------------");
		}

		#endregion Overriden Public Methods

		#region Error-Safe Helpers

		/// <summary>
		/// Attempts to resolve a host name-or-address to an IP address and return it,
		///  tolerating all manner of exceptions.
		/// </summary>
		/// <param name="hostNameOrAddress">Name of host or IP address containing
		///  destination target.</param>
		/// <returns>A valid IP address if successful, otherwise null.</returns>
		private IPAddress SafeTimedResolveHost(string hostNameOrAddress)
		{
			// Stays null whenever any of the handlers below catches, which tells DoGet to skip the
			// connection.
			IPAddress address = null;

			// The DNS timing covers failed lookups as well, because the try/catch runs inside the
			// timed delegate.
			CurrentMetric.DnsTiming = Context.TimingProvider.TimeExecution(delegate
			{
				try
				{
					// Item2 of the provider's result is taken as the address; the policy's
					// selection strategy decides which address the provider chooses.
					address = Context.DnsProvider.TimedResolveHost(hostNameOrAddress, Policy.DnsAddressSelectionStrategy).Item2;
				}
				catch(ArgumentNullException exception)
				{
					CurrentMetric.ErrorCode = "common.results.error.missing-host-name-or-address";
					Log.Debug($"{nameof(MonitorTestSession)}.{nameof(SafeTimedResolveHost)}", exception);
				}
				catch(ArgumentOutOfRangeException exception)
				{
					CurrentMetric.ErrorCode = "common.results.error.host-name-too-long";
					Log.Debug($"{nameof(MonitorTestSession)}.{nameof(SafeTimedResolveHost)}", exception);
				}
				catch(ArgumentException exception)
				{
					// Reached only by ArgumentException types other than the two subclasses above;
					// those clauses must stay first, or their more specific codes would never be
					// set.
					CurrentMetric.ErrorCode = "common.results.error.invalid-host-name";
					Log.Debug($"{nameof(MonitorTestSession)}.{nameof(SafeTimedResolveHost)}", exception);
				}
				catch(SocketException exception)
				{
					CurrentMetric.ErrorCode = "common.results.error.dns-resolution-failure";
					Log.Debug($"{nameof(MonitorTestSession)}.{nameof(SafeTimedResolveHost)}", exception);
				}
				catch(Exception exception)
				{
					CurrentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
					// Unexpected failures are logged at Warn, while the expected failures above
					// are logged only at Debug.
					Log.Warn($"{nameof(MonitorTestSession)}.{nameof(SafeTimedResolveHost)}", exception);
				}
			});

			return address;
		}

		/// <summary>
		/// Attempts to resolve a host address to its IP end point and tries to connect
		///  to it, tolerating all manner of exceptions.
		/// </summary>
		/// <param name="hostNameOrAddress">The host name or the Ip address</param>
		/// <param name="address">The ip Address</param>
		/// <param name="port">The port</param>
		/// <returns>A <see cref="ITcpClient"/>object  if successful, otherwise null.</returns>
		private ITcpClient SafeCreateAndConnectTcpClient(string hostNameOrAddress, IPAddress address, InternetPort port)
		{
			// Built outside the timed try block, so a port outside 0–65535 throws straight to
			// DoGet's handler instead of being mapped here.
			var endpoint = new IPEndPoint(address, (int)port);
			ITcpClient tcpClient = null;

			CurrentMetric.ConnectTiming = Context.TimingProvider.TimeExecution(delegate
			{
				try
				{
					tcpClient = Context.SocketsProvider.CreateTcpClient();
					tcpClient.ReceiveBufferSize = Policy.ReceiveBufferSize;

					// A positive override sets both timeouts to the same value. For example, 10000
					// gives 10000 ms each way, while 0 keeps the separate policy values (30000 ms
					// receive and 5000 ms send by default).
					if(Policy.TimeoutTimeMSecOverride <= 0)
					{
						tcpClient.ReceiveTimeout = Policy.ReceiveTimeout;
						tcpClient.SendTimeout = Policy.SendTimeout;
					}
					else
					{
						tcpClient.ReceiveTimeout = tcpClient.SendTimeout = Policy.TimeoutTimeMSecOverride;
					}


					tcpClient.Connect(endpoint);
				}
				catch(ArgumentOutOfRangeException exception)
				{
					CurrentMetric.ErrorCode = "common.results.error.unknown-connect-failure";
					Log.Info($"{nameof(MonitorTestSession)}.{nameof(SafeCreateAndConnectTcpClient)}", exception);
				}
				catch(SocketException exception)
				{
					GetExactSocketException(exception);
					Log.Info($"{nameof(MonitorTestSession)}.{nameof(SafeCreateAndConnectTcpClient)}", exception);
				}
				catch(Exception exception)
				{
					CurrentMetric.ErrorCode = "common.results.error.unknown-internal-failure";
					Log.Info($"{nameof(MonitorTestSession)}.{nameof(SafeCreateAndConnectTcpClient)}", exception);
				}
				finally
				{
					// Disposes of any client that is missing or not connected, so the caller gets
					// either a connected client or null.
					if(tcpClient?.Connected != true)
					{
						DisposeAndReturnNull(ref tcpClient);
					}
				}
			});

			return tcpClient;
		}

		private void SendMailCommands(SmtpClient smtpClient)
		{
			if(Policy.MailRecipients != null)
			{
				// SendTiming is measured only when recipients are configured.
				CurrentMetric.SendTiming = Context.TimingProvider.TimeExecution(delegate
				{
					// The && short-circuits, so each command runs only if the one before it
					// succeeded, and QUIT is sent only after MAIL FROM, RCPT TO and DATA have all
					// succeeded.
					if(smtpClient.SafeMailSyncCommandMailFrom() &&
									smtpClient.SafeMailSyncCommandRcptTo() &&
									smtpClient.SafeMailSyncCommandDataMessage())
					{
						//end of message block
						smtpClient.SafeMailSyncCommandQuit();
					}
				});
			}
			else
			{
				// With no recipients the probe only checks the connection and login, and then
				// sends QUIT.
				smtpClient.SafeMailSyncCommandQuit();
			}
		}

		/// <summary>
		/// This corrects SmtpClient ordering in case that something is missing
		/// </summary>
		/// <param name="smtpClient">SmtpClient instance</param>
		private void SendSmtpCommands(SmtpClient smtpClient)
		{
			// Each step runs only after the one before it succeeds. STARTTLS is skipped for plain
			// smtp and AUTH is skipped without credentials, and a failing step stops the rest,
			// including QUIT.
			if(smtpClient.SafeMailSyncCommandPreHelo())
			{
				//Pre-Authentication
				if(smtpClient.SafeMailSyncCommandHelo())
				{
					//SignIn
					if(!IsSecure || smtpClient.SafeMailSyncCommandStartTls())
					{
						//in Secure-Connection
						if(!HasAuthentication || smtpClient.SafeMailSyncCommandAuth())
						{
							//After-Authentication
							SendMailCommands(smtpClient);
						}
					}
				}
			}
		}

		#endregion Error-Safe Helpers

		#region Other Helpers
		private Uri UriSchemeRecover(Uri url)
		{
			var fixedUri = new UriBuilder(url);

			// Any unrecognised scheme is treated as plain, unsecured smtp.
			switch(fixedUri.Scheme)
			{
				case "cp-smtp":
				{
					fixedUri.Scheme = "smtp";
					IsSecure = false;
					break;
				}
				case "cp-smtps":
				{
					fixedUri.Scheme = "smtps";
					IsSecure = true;
					break;
				}
				default:
				{
					fixedUri.Scheme = "smtp";
					IsSecure = false;
				}
				break;
			}

			if(fixedUri.Port == -1)
			{
				fixedUri.Port = (int)Policy.DefaultPort;
			}

			return fixedUri.Uri;
		}

		private void GetExactSocketException(SocketException exception)
		{
			// Only timeouts, refusals and resets get specific codes; every other socket error is
			// reported as an unknown connect failure.
			if(TemporarySocketSmtpErrorsTable.TryGetValue(exception.SocketErrorCode, out var description))
			{
				CurrentMetric.ErrorCode = description;
			}
			else
			{
				CurrentMetric.ErrorCode = "common.results.error.unknown-connect-failure";
			}
		}

		/// <summary>
		/// Through ref this clears the caller's variable as well; the return value is always null.
		/// </summary>
		private static ITcpClient DisposeAndReturnNull(ref ITcpClient tcpClient)
		{
			tcpClient?.Dispose();

			ITcpClient retVal;
			retVal = tcpClient = null;

			return retVal;
		}

		#endregion Other Helpers
		#region Overriden Class

		private void DoGet(Uri url)
		{
			IPAddress ipAddress = null;
			ITcpClient tcpClient = null;
			SmtpClient smtpClient = null;

			try
			{
				// Runs first so that CurrentMetric exists before the helpers write timings and
				// error codes into it.
				AddStepMetric(url);

				ipAddress = SafeTimedResolveHost(url.DnsSafeHost);

				// A null result means the helper has already recorded an error code, so the later
				// stages are skipped.
				if(ipAddress != null)
				{
					tcpClient = SafeCreateAndConnectTcpClient(url.DnsSafeHost, ipAddress, new InternetPort(url.Port));

					if(tcpClient != null)
					{
						smtpClient = new SmtpClient(Policy, url, IsSecure, tcpClient.GetStream(), Context, CurrentMetric, Log);

						SendSmtpCommands(smtpClient);
					}
				}
			}
			catch(SocketException exception)
			{
				GetExactSocketException(exception);
				Log.Info($"{nameof(MonitorTestSession)}.{nameof(SafeCreateAndConnectTcpClient)}", exception);
			}
			catch(Exception exception)
			{
				CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
				Log.Info($"{nameof(MonitorTestSession)}.{nameof(DoGet)}", exception);
			}
			finally
			{
				// Filled in even on failure; Address stays null when DNS resolution failed.
				CurrentMetric.Url = url;
				CurrentMetric.HostName = url.DnsSafeHost;
				CurrentMetric.Address = ipAddress;
				CurrentMetric.Port = new InternetPort(url.Port);

				if(tcpClient != null)
				{
					tcpClient.Close();
				}

				if(smtpClient != null)
				{
					// The transcripts are copied whenever an SmtpClient was created, including
					// when the dialogue stopped partway.
					CurrentMetric.ServerData = smtpClient.ServerData.ToString();
					CurrentMetric.TransactionData = smtpClient.TransactionData.ToString();

					smtpClient.Stream?.Close();
				}
			}
		}
		#endregion Overriden Class
	}
}
