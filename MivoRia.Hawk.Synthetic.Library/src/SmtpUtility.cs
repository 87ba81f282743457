/*
 * Runs one synthetic SMTP check. Smtp validates the test URL and, for tests with a certain flag
 * bit, the message; it then resolves the host, and SmtpSync connects a TcpClient. MailSync then
 * walks greeting, HELO/EHLO, optional STARTTLS, optional AUTH, MAIL FROM, RCPT TO, DATA and QUIT
 * in that order, each exchange through MailSyncCommand. Steps record failures in the shared
 * SmtpData through ErrorCode, and callers chain steps with && so the first failure stops the
 * sequence. One StopWatch passes down the chain and timings are stored per phase, while server
 * replies and the full transcript build up in two StringBuilders copied into SmtpData at the end.
 * Buffer size and timeouts live in static fields that parameters registered by AddParameters
 * overwrite, so every run shares them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using Regex = MivoRia.Common.Shared.SafeRegex.Regex;


namespace MivoRia.Hawk.Synthetic.Library
	{
	/// <summary>
	/// Holds no per-run state: everything a run produces goes into the SmtpData returned by Smtp,
	/// and the static fields below hold only configuration read by every run.
	/// </summary>
	public static class SmtpUtility
		{
	#region "Member Variables"

		#region "Constants"

		/// <summary>
		/// The same value sizes both the TcpClient receive buffer and the byte array each read
		/// fills, so a reply longer than it is collected over several reads in MailSyncCommand.
		/// </summary>
		private const string ParameterBufferSize = "SmtpBufferSize";
		private const string ParameterBufferSizeDescription = "Specifies the fixed buffer size used for SMTP receive data.";
		private static readonly ConfigParameterIntegerLimits ParameterBufferSizeLimits = new ConfigParameterIntegerLimits(4096, 1024, 65535);

		/// <summary>
		/// Applied only to the wait on BeginConnect in ConnectSync; the per-test override computed
		/// in Smtp replaces the send and receive timeouts but not this one.
		/// </summary>
		private const string ParameterConnectTimeoutMSec = "SmtpConnectTimeoutMSec";
		private const string ParameterConnectTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a SMTP 'connect'.";
		private static readonly ConfigParameterIntegerLimits ParameterConnectTimeoutMSecLimits = new ConfigParameterIntegerLimits(5000, 2500, 10000);
		
		private const string ParameterDebugMore = "SmtpDebugMore";
		private const bool ParameterDebugMoreDefault = false;
		private const string ParameterDebugMoreDescription = "Indicates whether or not to more detailed debugging on SMTP test-runs.";
		/// <summary>
		/// Gates dumping the first 10,000 characters of the message and of the transcript; the
		/// message dump also needs log.AllowDebug, the transcript dump only a non-null logger.
		/// </summary>
		private static bool _debugMore = ParameterDebugMoreDefault;

		private const string ParameterSendTimeoutMSec = "SmtpSendTimeoutMSec";
		private const string ParameterSendTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a SMTP 'send'.";
		private static readonly ConfigParameterIntegerLimits ParameterSendTimeoutMSecLimits = new ConfigParameterIntegerLimits(5000, 2500, 10000);

		private const string ParameterReceiveTimeoutMSec = "SmtpReceiveTimeoutMSec";
		private const string ParameterReceiveTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a SMTP 'receive'.";
		/// <summary>
		/// Bounds each blocking stream.Read; when it expires the read throws and MailSyncCommand
		/// records that step's timeout code.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterReceiveTimeoutMSecLimits = new ConfigParameterIntegerLimits(10000, 5000, 20000);


		/// <summary>
		/// Sender used for MAIL FROM when the message headers hold no From line.
		/// </summary>
		private const string DefaultMailFrom = "noreply@mivoria.com";
		/// <summary>
		/// Port used when the URL gives none, gives a non-numeric one, or gives one of zero or
		/// less.
		/// </summary>
		private const int DefaultPort = 25;

		/// <summary>
		/// A URL with this scheme, compared case-insensitively, makes the session upgrade with
		/// STARTTLS after the plaintext greeting and EHLO; any other scheme stays plain text
		/// throughout.
		/// </summary>
		private const string SecureSmtpScheme = "smtps";


		/// <summary>
		/// Fixed commands carry their CRLF terminator; the byte forms below are encoded once and
		/// written directly by MailSyncCommand's byte[] overload.
		/// </summary>
		private const string CommandAuthCramMD5 = "AUTH CRAM-MD5\r\n";
		private const string CommandAuthLogin = "AUTH LOGIN\r\n";
		private const string CommandData = "DATA\r\n";
		private const string CommandQuit = "QUIT\r\n";
		private const string CommandStartTls = "STARTTLS\r\n";

		private static readonly byte[] CommandAuthCramMD5SendBytes = Encoding.UTF8.GetBytes(CommandAuthCramMD5);
		private static readonly byte[] CommandAuthLoginSendBytes = Encoding.UTF8.GetBytes(CommandAuthLogin);
		private static readonly byte[] CommandDataSendBytes = Encoding.UTF8.GetBytes(CommandData);
		private static readonly byte[] CommandQuitSendBytes = Encoding.UTF8.GetBytes(CommandQuit);
		private static readonly byte[] CommandStartTlsSendBytes = Encoding.UTF8.GetBytes(CommandStartTls);


		/// <summary>
		/// Each array lists the reply prefixes MailSyncCommand accepts for one step; matching is an
		/// ordinal StartsWith on the whole reply, so for a multiline reply only the first line's
		/// code counts.
		/// </summary>
		private static readonly string[] ValidResponseCodesPreHeloCommand = new[] { "220" }; // <servername> Service Ready 
		private static readonly string[] ValidResponseCodesAuthCommand = new[] { "334" }; // AUTH LOGIN => user/pass prompts
		private static readonly string[] ValidResponseCodesAuthCommandFinal = new[] { "235" }; // AUTH LOGIN => Success
		private static readonly string[] ValidResponseCodesDataCommand = new[] { "354" }; // DATA prompt to send message data 
		private static readonly string[] ValidResponseCodesDefault = new[] { "250" };
		private static readonly string[] ValidResponseCodesHeloCommand = new[] { "250" };
		private static readonly string[] ValidResponseCodesMailFromCommand = new[] { "250" };
		private static readonly string[] ValidResponseCodesMessage = new[] { "250" }; // MESSAGE/Mailed Message Acceptance
		private static readonly string[] ValidResponseCodesStartTlsCommand = new[] { "220" };
		private static readonly string[] ValidResponseCodesQuitCommand = new[] { "221" };

		/// <summary>
		/// Group 2 captures the header value from its first non-space character; since header lines
		/// are split on '\n' the value may keep a trailing '\r', which the caller trims.
		/// </summary>
		private static readonly Regex RegexMailFrom = new Regex(@"^(from):\s*(\S.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// To, Cc and Bcc lines match alike, so blind-copy recipients also receive RCPT TO
		/// commands.
		/// </summary>
		private static readonly Regex RegexRecipient = new Regex(@"^(to|cc|bcc):\s*(\S.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// Hasher used by EncryptCramMD5 for shortening keys over 64 bytes and for both the inner
		/// and outer hashes.
		/// </summary>
		private static readonly EncryptUtility EncryptMD5 = new EncryptUtility(EncryptUtility.Choice.MD5);

		#endregion

		#region "Parameters"

		/// <summary>
		/// Fields start at the limits' DefaultInt and change only when a parameter registered in
		/// AddParameters fires OnSetValue; being static, a change applies to every later run.
		/// </summary>
		private static int _bufferSize = ParameterBufferSizeLimits.DefaultInt;
		private static int _connectTimeoutMSec = ParameterConnectTimeoutMSecLimits.DefaultInt;
		private static int _receiveTimeoutMSec = ParameterReceiveTimeoutMSecLimits.DefaultInt;
		private static int _sendTimeoutMSec = ParameterSendTimeoutMSecLimits.DefaultInt;

		#endregion

	#endregion

	#region "Properties"

		/// <summary>
		/// Read-only views of the current values; the only writers are the OnSetValue handlers
		/// below.
		/// </summary>
		public static int BufferSize
			{
			get
				{
				return _bufferSize;
				}
			}

		public static int ConnectTimeoutMSec
			{
			get
				{
				return _connectTimeoutMSec;
				}
			}

		public static int ReceiveTimeoutMSec
			{
			get
				{
				return _receiveTimeoutMSec;
				}
			}


		public static int SendTimeoutMSec
			{
			get
				{
				return _sendTimeoutMSec;
				}
			}

	#endregion

	#region "Public Methods"
	
		/// <summary>
		/// Registers five parameters, each wired to a handler that copies the new value into its
		/// static field; until the container sets a value, the fields keep their defaults.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
			{
			ConfigParameter param;

			// DebugMore
			param = new ConfigParameter(ParameterDebugMore, ParameterDebugMoreDescription, ParameterDebugMoreDefault,
				ConfigParameter.ParameterType.Bool);
			param.OnSetValue += param_OnSetValueDebugMore;
			parameters.Add(param);

			// SendTimeoutMSec
			param = new ConfigParameter(ParameterSendTimeoutMSec, ParameterSendTimeoutMSecDescription, ParameterSendTimeoutMSecLimits);
			param.OnSetValue += param_OnSetValueSendTimeoutMSec;
			parameters.Add(param);

			// BufferSize
			param = new ConfigParameter(ParameterBufferSize, ParameterBufferSizeDescription, ParameterBufferSizeLimits);
			param.OnSetValue += param_OnSetValueBufferSize;
			parameters.Add(param);

			// ConnectTimeoutMSec
			param = new ConfigParameter(ParameterConnectTimeoutMSec, ParameterConnectTimeoutMSecDescription, ParameterConnectTimeoutMSecLimits);
			param.OnSetValue += param_OnSetValueConnectTimeoutMSec;
			parameters.Add(param);

			// ReceiveTimeoutMSec
			param = new ConfigParameter(ParameterReceiveTimeoutMSec, ParameterReceiveTimeoutMSecDescription, ParameterReceiveTimeoutMSecLimits);
			param.OnSetValue += param_OnSetValueReceiveTimeoutMSec;
			parameters.Add(param);
			}

		/// <summary>
		/// Each stage runs only if the previous one succeeded and leaves its failure in
		/// smtpData.ErrorCode; an exception escaping the stages becomes UnhandledException, so
		/// callers inspect the returned object rather than catch.
		/// </summary>
		public static SmtpData Smtp(SyntheticNodeTest test, Logger log)
			{
			var smtpData = new SmtpData();
			// A null URL becomes empty, which ValidateUrl rejects as InvalidUrl because no dotted
			// host can be found in it.
			var url = test.Url ?? string.Empty;
			var isSmtps = false;
			var debugEnabled = (null != log) && log.AllowDebug;
			var messageData = test.RequestPostData;
			string mailFrom = null;
			List<string> listRecipients = null;
			string username, password;
			var authType = (AvailableAuthenticationMethodType)(test.AuthenticationMethodTypeId);
			// Bit value 16 of the test's flags decides whether the message is parsed and sent;
			// when clear, ValidateMessage is skipped, listRecipients stays null and MailSync sends
			// QUIT right after authentication.
			var isPostConnect = 0 < (test.FtpTestBitFlags & 16);
			// Per-test limit in seconds turned into milliseconds: 7 gives 7000, used for both send
			// and receive; zero or a negative value gives 0, which keeps the configured timeouts.
			var timeoutTimesMSecOverride = Math.Max(0, (test.MaxStepRuntimeSecOverride * 1000));

			try
				{
				var isValidUrl = ValidateUrl(url, smtpData, ref isSmtps);
				if (isValidUrl)
					{
					// The short-circuit runs ValidateMessage only for flagged tests; through ref
					// it replaces messageData with the terminated form and fills mailFrom and
					// listRecipients.
					if (!isPostConnect || ValidateMessage(smtpData, ref messageData, ref mailFrom, ref listRecipients))
						{
						if (DnsSync(smtpData))
							{
							if (!string.IsNullOrEmpty(messageData) && debugEnabled && _debugMore)
								{
								log?.From().Debug("test_id={0}, url={1}\r\n<< MESSAGE-DATA (1st-10K) >>\r\n{2}",
									test.TestKey, url,
									messageData.Substring(0,
										Math.Min(10000, messageData.Length)));
								}

							username = test.AuthenticationUserName;
							// The password is decrypted only after the URL, message and DNS stages
							// have passed.
							password = test.DecryptPassword();

							SmtpSync(smtpData, isSmtps, username, password, authType, mailFrom, listRecipients, messageData, log, timeoutTimesMSecOverride);

							if (_debugMore && (null != log) && !string.IsNullOrEmpty(smtpData.TransactionData))
								{
								log?.Debug("test_id={0}, url={1}\r\n<< TRANSACTION (1st-10K) >>\r\n{2}",
									test.TestKey, url,
									smtpData.TransactionData.Substring(0, Math.Min(10000, smtpData.TransactionData.Length)));
								}
							}
						}
					}
				}
			catch (Exception ex)
				{
				// Overwrites any code a stage had already set, so the reported error is the
				// exception, not the earlier stage result.
				smtpData.ErrorCode = AvailableSmtpErrorCode.UnhandledException;
				log?.From().Warn(ex, "test_id={0}, url={1}", test.TestKey, url);
				}

			return smtpData;
			}
	#endregion

	#region "Other Methods"

		/// <summary>
		/// Each handler casts sender to ConfigParameter, so it must only be attached to
		/// ConfigParameter events, as AddParameters does.
		/// </summary>
		private static void param_OnSetValueSendTimeoutMSec(object sender, EventArgs e)
			{
			_sendTimeoutMSec = ((ConfigParameter)sender).ValueInt;
			}

		private static void param_OnSetValueDebugMore(object sender, EventArgs e)
			{
			_debugMore = ((ConfigParameter)sender).ValueBool;
			}

		private static void param_OnSetValueBufferSize(object sender, EventArgs e)
			{
			_bufferSize = ((ConfigParameter)sender).ValueInt;
			}

		private static void param_OnSetValueConnectTimeoutMSec(object sender, EventArgs e)
			{
			_connectTimeoutMSec = ((ConfigParameter)sender).ValueInt;
			}

		private static void param_OnSetValueReceiveTimeoutMSec(object sender, EventArgs e)
			{
			_receiveTimeoutMSec = ((ConfigParameter)sender).ValueInt;
			}

		private static bool ValidateUrl(string url, SmtpData smtpData, ref bool isSmtps)
			{
			string hostStr;
			var fullUrl = url;
			// Everything before '://' is the scheme; an empty scheme, as in '://host', is stripped
			// without touching isSmtps.
			var index = url.IndexOf("://", StringComparison.Ordinal);
			var port = DefaultPort;

			// Process Scheme
			if (0 <= index)
				{
				if (0 < index)
					{
					var scheme = url.Substring(0, index);

					isSmtps = string.Equals(SecureSmtpScheme, scheme, StringComparison.OrdinalIgnoreCase);

					}

				url = url.Substring(index + 3);
				fullUrl = url;
				}

			// Extract/Normalize Port
			index = url.LastIndexOf(':');
			// LastIndexOf finds the port separator: 'host.com:' keeps port 25 because nothing
			// follows the colon, and 'host.com:abc' or 'host.com:0' fall back to 25; a colon at
			// index 0 is not read as a port.
			if (0 < index)
				{
				fullUrl = url.Substring(0, index);

				if (index < url.Length - 1)
					{
					if (!int.TryParse(url.Substring(index + 1), out port))
						{
						port = DefaultPort;
						}
					else if (0 >= port)
						{
						port = DefaultPort;
						}
					}
				}

			// Host must hold a domain separator that is neither first nor last
			index = fullUrl.LastIndexOf('.');
			if (0 < index && index < fullUrl.Length - 1) 
				{
				hostStr = fullUrl;
				}
			else
				{
				hostStr = null;
				}

			// Verify port & host are valid
			var isValidUrl = null != hostStr
					   && 0 < port
					   && port <= ushort.MaxValue;
			// The upper bound rejects a parsed port such as 70000, so the ushort cast below cannot
			// wrap.
			if (isValidUrl)
				{
				smtpData.Host = hostStr;
				smtpData.Port = (ushort)port;
				}
			else
				{
				// On failure Host keeps the stripped URL, port included, for reporting; an error
				// code already present is not overwritten.
				smtpData.Host = url;
				if (smtpData.ErrorCode == AvailableSmtpErrorCode.NoError)
					{
					smtpData.ErrorCode = AvailableSmtpErrorCode.InvalidUrl;
					}
				}

			return isValidUrl;
			}

		/// <summary>
		/// Fails with NoMessageData on empty input and NoRecipients when no To, Cc or Bcc header
		/// matched; on success messageData holds the terminated text that DATA later sends.
		/// </summary>
		private static bool ValidateMessage(SmtpData smtpData, ref string messageData, ref string mailFrom, ref List<string> listRecipients)
			{
			var isValidMessage = true;

			if (!string.IsNullOrEmpty(messageData))
				{
				// Prepare the message data
				messageData = PrepareMessageData(messageData);

				// Extract the message headers
				var messageHeaders = ExtractMailHeaders(messageData);
				// Headers are read from the prepared text, which was trimmed, so leading blank
				// lines cannot make ExtractMailHeaders find its separator at position 0.
				ExtractMailFromAndRecipients(messageHeaders, out mailFrom, out listRecipients);
				// Verify at least one recipient is defined
				if (null == listRecipients)
					{
					smtpData.ErrorCode = AvailableSmtpErrorCode.NoRecipients;
					isValidMessage = false;
					}
				}
			else
				{
				smtpData.ErrorCode = AvailableSmtpErrorCode.NoMessageData;
				isValidMessage = false;
				}

			return isValidMessage;
			}
		/// <summary>
		/// An IP literal is used directly, with no lookup and no DnsTimeMSec; otherwise the first
		/// resolved address is taken, and any lookup exception, an empty address list included,
		/// becomes a Dns error.
		/// </summary>
		private static bool DnsSync(SmtpData smtpData)
			{
			var host = smtpData.Host;
			var hasAddress = IPAddress.TryParse(host, out var address);
			var isValidDns = true;

			if (!hasAddress)
				{
				// Need to perform DNS Lookup Synchronously
				var watch = new StopWatch(true);

				try
					{
					address = Dns.GetHostEntry(host).AddressList[0];
					smtpData.Address = address;

					isValidDns = true;
					}
				catch (Exception)
					{
					smtpData.ErrorCode = AvailableSmtpErrorCode.Dns;
					isValidDns = false;
					}
				finally
					{
					// Stored in finally so a failed lookup still reports how long it took.
					smtpData.DnsTimeMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
					}
				}
			else
				{
				smtpData.Address = address;
				}

			return isValidDns;
			}

		/// <summary>
		/// Owns the TcpClient for one run: sets buffer and timeouts, connects, hands off to
		/// MailSync, and closes the client in finally, which also ends the network stream MailSync
		/// wrote through.
		/// </summary>
		private static void SmtpSync(SmtpData smtpData, bool isSmtps, string username, string password, AvailableAuthenticationMethodType authType, string mailFrom, List<string> listRecipients, string messageData, Logger log, int timeoutTimesMSecOverride)
			{
			var client = new TcpClient();
			var watch = new StopWatch();
			// One buffer is reused by every exchange in the session; MailSyncCommand turns each
			// read into a string at once, before the next read overwrites it.
			var receiveBuffer = new byte[_bufferSize];

			try
				{
				// Configure client TcpClient
				client.ReceiveBufferSize = _bufferSize;
				// An override of zero keeps the separate configured send and receive values; a
				// positive override applies to both directions.
				if (timeoutTimesMSecOverride <= 0)
					{
					client.ReceiveTimeout = _receiveTimeoutMSec;
					client.SendTimeout = _sendTimeoutMSec;
					}
				else
					{
					client.ReceiveTimeout = client.SendTimeout = timeoutTimesMSecOverride;
					}


				// NOTE: As this is a "synchronous-only" call, there will be no
				//			pending Connect() nor Send/Receive() nor Disconnect() 
				//			calls other than those initiated here
				if (ConnectSync(smtpData, client, watch, smtpData.Address, smtpData.Port))
					{
					// SMTP Protocol HELO/HELO, AUTH, MAIL, RCPT, DATA, MESSAGE
					MailSync(smtpData, client, watch, isSmtps, username, password, authType, mailFrom, listRecipients, messageData, receiveBuffer, log);
					}
				}
			catch (Exception e)
				{
				// ConnectSync and MailSync each catch their own exceptions, so this mainly covers
				// failures while configuring the client.
				smtpData.ErrorCode = AvailableSmtpErrorCode.UnhandledException;
				if ((null != log) && log.AllowDebug)
					{
					log.Debug("SmtpUtility.Smtp:  {0} - url={1}, msg=\"{2}\"", e.GetType().Name, smtpData.HostAddress, e.Message);
					}
				}
			finally
				{
				client.Close();
				}
			}

		/// <summary>
		/// The bounded wait on BeginConnect's handle enforces _connectTimeoutMSec; on timeout the
		/// client is closed and ConnectTimeout set, while a refused or failed connect surfaces from
		/// EndConnect as an exception.
		/// </summary>
		private static bool ConnectSync(SmtpData smtpData, TcpClient client, StopWatch watch, IPAddress addr, int port)
			{
			watch.Start();
			try
				{
				var result = client.BeginConnect(addr, port, null, null);
				if (!result.AsyncWaitHandle.WaitOne(_connectTimeoutMSec))
					{
					client.Close();
					smtpData.ErrorCode = AvailableSmtpErrorCode.ConnectTimeout;
					}
				else
					{
					client.EndConnect(result);
					}

				}
			catch (SocketException e)
				{
				// A SocketException whose ErrorCode equals TimedOut is still reported as
				// ConnectTimeout; every other socket error becomes ConnectFailure.
				smtpData.ErrorCode = ((int)SocketError.TimedOut == e.ErrorCode) 
					? AvailableSmtpErrorCode.ConnectTimeout
					: AvailableSmtpErrorCode.ConnectFailure;
				}
			catch (Exception ex)
				{
				if (null != ex)
					{
					smtpData.ErrorCode = AvailableSmtpErrorCode.ConnectFailure;
					}
				}
			finally
				{
				smtpData.ConnectTimeMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
				}

			// Success is read from HasError, so any error already set on smtpData before this call
			// also yields false.
			return !smtpData.HasError;
			}

		/// <summary>
		/// Drives the SMTP dialogue over one stream that becomes the SslStream after STARTTLS; the
		/// transcript and replies built here are copied to smtpData in finally even when a step
		/// fails or throws.
		/// </summary>
		private static bool MailSync(SmtpData smtpData, TcpClient client, StopWatch watch, bool isSmtps, string username, string password, AvailableAuthenticationMethodType authType, string mailFrom, List<string> listRecipients, string messageData, byte[] receiveBuffer, Logger log)
			{
			var host = smtpData.Host;
			var serverData = new StringBuilder();
			var transactionData = new StringBuilder();
			Stream stream = client.GetStream();
			SslStream sslStream = null;
			bool hasMailTransaction = false;

			try
				{
				// 1st:  Conduct HELO/EHLO ... MAIL FROM ... FINALIZE
				var isSyncSequencePreGreeting = MailSyncCommandHelo(smtpData, stream, host, isSmtps, username, password, receiveBuffer, serverData, transactionData, true, watch)
											 && MailSyncCommandStartTls(smtpData, stream, host, isSmtps, username, password, out sslStream, receiveBuffer, serverData, transactionData, log, watch);
				// Passing true makes the first HELO step read the server greeting before
				// EHLO/HELO; the STARTTLS step returns true without sending anything unless
				// isSmtps, and when it runs it repeats EHLO over TLS.
				if (isSyncSequencePreGreeting)
					{
					// Negotiated SSL?  Then re-assign this as the active stream
					if (null != sslStream)
						{
						// From here every command, AUTH credentials included, goes through the
						// encrypted stream when TLS was negotiated.
						stream = sslStream;
						}

					// 2nd:  Conduct AUTH...
					var isSyncSequenceAuth = MailSyncCommandAuth(smtpData, stream, username, password, authType, receiveBuffer, serverData, transactionData, watch);
					if (isSyncSequenceAuth)
						{
						// MailSendTimeMSec is reported only when this point is reached and
						// recipients exist; the watch restarted here covers MAIL FROM through
						// QUIT.
						hasMailTransaction = true;
						watch.Start();
						// A non-null recipient list only comes from ValidateMessage, which rejects
						// empty message data, so messageData.Length below cannot be taken on null.
						if (null != listRecipients)
							{
							// 3rd:  Conduct MAIL...
							var isSyncSequenceMail = MailSyncCommandMailFrom(smtpData, stream, mailFrom, messageData.Length, receiveBuffer, serverData, transactionData)
												  && MailSyncCommandRcptTo(smtpData, stream, listRecipients, receiveBuffer, serverData, transactionData)
												  && MailSyncCommandDataMessage(smtpData, stream, messageData, receiveBuffer, serverData, transactionData);

							// QUIT follows only a successful DATA exchange; if an earlier mail
							// step fails, the session ends by SmtpSync closing the client.
							if (isSyncSequenceMail)
								{
								// Counts characters of the prepared message, the same value sent
								// as SIZE in MAIL FROM.
								smtpData.MailBytes = messageData.Length;

								// 4th:  Conduct QUIT...
								MailSyncCommandQuit(smtpData, stream, receiveBuffer, serverData, transactionData);
								}
							}
						else
							{
							// 3rd:  Conduct QUIT...
							MailSyncCommandQuit(smtpData, stream, receiveBuffer, serverData, transactionData);
							}
						}
					}
				}
			catch (Exception e)
				{
				if (null != e)
					{
					smtpData.ErrorCode = AvailableSmtpErrorCode.UnhandledException;
					}
				}
			finally
				{
				// Stopping the watch in finally gives a duration even after a failed step, though
				// it is stored only under the condition below.
				var mailSendTime = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
				if (hasMailTransaction && (null != listRecipients))
					{
					smtpData.MailSendTimeMSec = mailSendTime;
					}

				// Empty builders become null rather than empty strings.
				smtpData.ServerData = 0 < serverData.Length 
					? serverData.ToString() 
					: null;

				smtpData.TransactionData = 0 < transactionData.Length 
					? transactionData.ToString() 
					: null;

				// Cleanup the SSL Stream (if necessary)
				if (null != sslStream)
					{
					// The SslStream was created with leaveInnerStreamOpen true, so closing it
					// leaves the network stream open for SmtpSync to close with the client.
					sslStream.Close();
					}
				}

			return !smtpData.HasError;
			}

		/// <summary>
		/// isPostConnect true is the first pass on the raw connection: it reads the greeting, times
		/// greeting and HELO separately, and uses the plain error codes; false is the repeat after
		/// TLS, with the Tls codes and no timing of its own, so its time falls into
		/// MailSslTimeMSec.
		/// </summary>
		private static bool MailSyncCommandHelo(SmtpData smtpData, Stream stream, string host, bool isSmtps, string username, string password, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData, bool isPostConnect, StopWatch watch)
			{
			var isSuccess = true;
			if (isPostConnect)
				{
				// Obtain Greeting (ie. "220 ..." from remote)
				watch.Start();
				// A null send buffer makes MailSyncCommand only read, which is how the greeting
				// the server sends on connect is collected.
				isSuccess = MailSyncCommand(smtpData, stream, (byte[])null, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.ConnectFailure, AvailableSmtpErrorCode.ConnectTimeout, ValidResponseCodesPreHeloCommand);
				smtpData.MailGreetingTimeMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
				}

			if (isSuccess)
				{
				// Send HELO/EHLO & Receive Response
				var hasAuthentication = HasAuthentication(username, password) || isSmtps;
				// EHLO is used whenever credentials are present or TLS will be started, since AUTH
				// and STARTTLS are ESMTP extensions; otherwise HELO. With credentials and host
				// 'mail.example.com' the line sent is 'EHLO mail.example.com\r\n'.
				var heloCommand = string.Format(CultureInfo.InvariantCulture, "{0} {1}\r\n", hasAuthentication ? "EHLO" : "HELO", host);
				transactionData.Append(heloCommand);
				var errorCodeFailure = isPostConnect ? (hasAuthentication ? AvailableSmtpErrorCode.HeloEtzSendFailure : AvailableSmtpErrorCode.HeloSendFailure)
					                                 : (hasAuthentication ? AvailableSmtpErrorCode.HeloEtzTlsSendFailure : AvailableSmtpErrorCode.HeloTlsSendFailure);
				var errorCodeTimeout = isPostConnect ? (hasAuthentication ? AvailableSmtpErrorCode.HeloEtzReceiveTimeout : AvailableSmtpErrorCode.HeloReceiveTimeout)
					                                 : (hasAuthentication ? AvailableSmtpErrorCode.HeloEtzTlsReceiveTimeout : AvailableSmtpErrorCode.HeloTlsReceiveTimeout);
				if (isPostConnect)
					{
					watch.Start();
					}
				isSuccess = MailSyncCommand(smtpData, stream, heloCommand, receiveBuffer, serverData, transactionData, errorCodeFailure, errorCodeTimeout, ValidResponseCodesHeloCommand);
				if (isPostConnect)
					{
					smtpData.MailHeloTimeMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
					}
				}

			return isSuccess;
			}

		/// <summary>
		/// Returns true with no stream when isSmtps is false. Otherwise it sends STARTTLS, expects
		/// 220, wraps the current stream, does the TLS handshake against the URL host and repeats
		/// EHLO inside TLS; a handshake or certificate failure becomes StartTlsHandshake.
		/// </summary>
		private static bool MailSyncCommandStartTls(SmtpData smtpData, Stream stream, string host, bool isSmtps, string username, string password, out SslStream sslStream, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData, Logger log, StopWatch watch)
			{
			// SSL?
			var isSuccess = !isSmtps;
			sslStream = null;
			if (!isSuccess)
				{
				// Send STARTTLS & Receive Response
				transactionData.Append(CommandStartTls);
				watch.Start();
				isSuccess = MailSyncCommand(smtpData, stream, CommandStartTlsSendBytes, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.StartTlsSendFailure, AvailableSmtpErrorCode.StartTlsReceiveTimeout, ValidResponseCodesStartTlsCommand);

				if (isSuccess)
					{
					// The callback rejects certificates with any policy error, which makes
					// AuthenticateAsClient throw into the catch below.
					sslStream = new SslStream(stream, true, ValidateServerCertificate);
					try
						{
						// The name passed is the host from the URL, so it must match the server
						// certificate for the callback to see no policy errors.
						sslStream.AuthenticateAsClient(host);
						isSuccess = MailSyncCommandHelo(smtpData, sslStream, host, isSmtps, username, password, receiveBuffer, serverData, transactionData, false, watch);
						}
					catch (Exception e)
						{
						log?.Warn("SmtpUtility.MailSyncCommandStartTls - {0} (host={1}) - {2}", 
							e.GetType().Name,
							host,
							e.Message);
						smtpData.ErrorCode = AvailableSmtpErrorCode.StartTlsHandshake;
						isSuccess = false;
						}
					}

				// Spans STARTTLS, the handshake and the second EHLO, and is stored even when one
				// of them fails.
				smtpData.MailSslTimeMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
				}

			return isSuccess;
			}

		private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
			{
			return SslPolicyErrors.None == sslPolicyErrors;
			}

		/// <summary>
		/// With no username or no password AUTH is skipped and reported as success; otherwise the
		/// test's method type picks CRAM-MD5 or LOGIN, and any other value falls back to AUTH
		/// PLAIN.
		/// </summary>
		private static bool MailSyncCommandAuth(SmtpData smtpData, Stream stream, string username, string password, AvailableAuthenticationMethodType authType, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData, StopWatch watch)
			{
			var isSuccess = !HasAuthentication(username, password);
			if (!isSuccess)
				{
				watch.Start();
				switch (authType)
					{
					case AvailableAuthenticationMethodType.CramMd5:
						{
						isSuccess = MailSyncCommandAuthCramMD5(smtpData, stream, username, password, receiveBuffer, serverData, transactionData);
						break;
						}
					case AvailableAuthenticationMethodType.LoginPlain:
						{
						isSuccess = MailSyncCommandAuthLogin(smtpData, stream, username, password, receiveBuffer, serverData, transactionData);
						break;
						}
					default:
						{
						isSuccess = MailSyncCommandAuthPlain(smtpData, stream, username, password, receiveBuffer, serverData, transactionData);
						break;
						}
					}

				smtpData.MailAuthenticationTimeMSec = MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
				}

			return isSuccess;
			}

		/// <summary>
		/// Single-line form with an empty authorization identity: user 'u' and password 'p' give
		/// bytes 00 75 00 70, base64 'AHUAcA==', sent as 'AUTH PLAIN AHUAcA==\r\n'; only a 235
		/// reply counts as success.
		/// </summary>
		private static bool MailSyncCommandAuthPlain(SmtpData smtpData, Stream stream, string username, string password, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData)
			{
			var usernameBytes = Encoding.UTF8.GetBytes(username);
			var passwordBytes = Encoding.UTF8.GetBytes(password);
			string sendString;
			using (var ms = new MemoryStream())
				{
				ms.WriteByte(0x00);
				ms.Write(usernameBytes, 0, usernameBytes.Length);
				ms.WriteByte(0x00);
				ms.Write(passwordBytes, 0, passwordBytes.Length);

				// Format:    AUTH PLAIN <base64(0+username+0+password)>
				sendString = Convert.ToBase64String(ms.ToArray());
				ms.Close();
				}

			// Format:    AUTH PLAIN <base64(0+username+0+password)>
			var authCommand = string.Format(CultureInfo.InvariantCulture, "AUTH PLAIN {0}\r\n", sendString);

			transactionData.Append(authCommand);

			return MailSyncCommand(smtpData, stream, authCommand, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.AuthenticationSendFailure, AvailableSmtpErrorCode.AuthenticationReceiveTimeout, ValidResponseCodesAuthCommandFinal);
			}

		/// <summary>
		/// Three round trips: AUTH LOGIN and the base64 username must each draw a 334 prompt, and
		/// the base64 password must draw 235. For user 'u' the second line sent is 'dQ==\r\n'.
		/// </summary>
		private static bool MailSyncCommandAuthLogin(SmtpData smtpData, Stream stream, string username, string password, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData)
			{
			// Send AUTH LOGIN & Receive Response
			transactionData.Append(CommandAuthLogin);
			var isSuccess = MailSyncCommand(smtpData, stream, CommandAuthLoginSendBytes, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.AuthenticationSendFailure, AvailableSmtpErrorCode.AuthenticationReceiveTimeout, ValidResponseCodesAuthCommand);

			if (isSuccess)
				{
				// Send Username (echoed by Base64) & Receive Response
				var usernameCommand = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(Encoding.UTF8.GetBytes(username)));
				transactionData.Append(usernameCommand);
				isSuccess = MailSyncCommand(smtpData, stream, usernameCommand, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.AuthenticationSendFailure, AvailableSmtpErrorCode.AuthenticationReceiveTimeout, ValidResponseCodesAuthCommand);
				if (isSuccess)
					{
					// Send Password (echoed by Base64) & Receive Response
					var passwordCommand = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));

					transactionData.Append(passwordCommand);
					isSuccess = MailSyncCommand(smtpData, stream, passwordCommand, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.AuthenticationSendFailure, AvailableSmtpErrorCode.AuthenticationReceiveTimeout, ValidResponseCodesAuthCommandFinal);
					}
				}

			return isSuccess;
			}

		/// <summary>
		/// The first reply goes into a private builder so the challenge can be parsed, then is
		/// appended to the transcript by hand; serverData still receives it inside MailSyncCommand.
		/// </summary>
		private static bool MailSyncCommandAuthCramMD5(SmtpData smtpData, Stream stream, string username, string password, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData)
			{
			// Send AUTH CRAM-MD5 & Receive Response
			transactionData.Append(CommandAuthCramMD5);
			var sd = new StringBuilder();
			var isSuccess = MailSyncCommand(smtpData, stream, CommandAuthCramMD5SendBytes, receiveBuffer, serverData, sd, AvailableSmtpErrorCode.AuthenticationSendFailure, AvailableSmtpErrorCode.AuthenticationReceiveTimeout, ValidResponseCodesAuthCommand);

			// Data received back is of form:  334 <challenge>
			//    ... we need to pull <challenge>
			var challenge = sd.ToString();
			transactionData.Append(challenge);

			if (isSuccess)
				{
				// Drops the reply code: '334 <base64>\r\n' leaves only the base64 text, trimmed of
				// its CRLF. A challenge that is not valid base64 throws, and MailSync records
				// UnhandledException.
				var pos = challenge.IndexOf(' ');
				if (0 < pos)
					{
					challenge = challenge.Substring(pos + 1).Trim();
					}

				// Convert to Bytes
				var challengeBytes = Convert.FromBase64String(challenge);
				var passwordBytes = Encoding.UTF8.GetBytes(password);
				var usernameBytes = Encoding.UTF8.GetBytes(username);

				// Encode the combination of password with the challenge ... then re-encode this with the username
				var encPassword = EncryptCramMD5(passwordBytes, challengeBytes);

				// The final result:  Encode the username (in UTF8) with the encoded password as prepared (above)
				var hexBytes = Encoding.ASCII.GetBytes(encPassword.ConvertByteArrayToHexString().ToLowerInvariant());
				// The response is '<username> <lowercase hex digest>' encoded as base64; a 16-byte
				// MD5 digest gives 32 hex characters after the single space.
				var finalBytes = new byte[usernameBytes.Length + 1 + hexBytes.Length];
				Array.Copy(usernameBytes, finalBytes, usernameBytes.Length);
				finalBytes[usernameBytes.Length] = (byte)' ';
				Array.Copy(hexBytes, 0, finalBytes, usernameBytes.Length + 1, hexBytes.Length);

				// Send <crammd5>, then await response
				var finalCommand = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(finalBytes));
				transactionData.Append(finalCommand);
				isSuccess = MailSyncCommand(smtpData, stream, finalCommand, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.AuthenticationSendFailure, AvailableSmtpErrorCode.AuthenticationReceiveTimeout, ValidResponseCodesAuthCommandFinal);
				}

			return isSuccess;
			}

		/// <summary>
		/// mailFrom goes in exactly as taken from the From header, angle brackets included if
		/// present, or the default sender; SIZE is the prepared message's character count.
		/// </summary>
		private static bool MailSyncCommandMailFrom(SmtpData smtpData, Stream stream, string mailFrom, int size, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData)
			{
			// Send MAIL FROM: <mailfrom> & Receive Response
			var mailFromCommand = string.Format(CultureInfo.InvariantCulture, "MAIL FROM:{0} SIZE={1}\r\n", mailFrom, size);
			transactionData.Append(mailFromCommand);

			return MailSyncCommand(smtpData, stream, mailFromCommand, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.MailFromSendFailure, AvailableSmtpErrorCode.MailFromReceiveTimeout, ValidResponseCodesMailFromCommand);
			}

		/// <summary>
		/// Sends one RCPT TO per recipient in header order and stops at the first reply not
		/// starting with 250, leaving that step's error code.
		/// </summary>
		private static bool MailSyncCommandRcptTo(SmtpData smtpData, Stream stream, IList<string> listRecipients, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData)
			{
			// Repeat (as necessary) recipient list:   RCPT TO: <recipient> & Receive Response
			var isSuccess = true;
			var count = listRecipients.Count;
			for (var i = 0; i < count; i++)
				{
				var rcptToCommand = string.Format(CultureInfo.InvariantCulture, "RCPT TO:{0}\r\n", listRecipients[i]);
				transactionData.Append(rcptToCommand);

				if (!MailSyncCommand(smtpData, stream, rcptToCommand, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.RcptToSendFailure, AvailableSmtpErrorCode.RcptToReceiveTimeout, ValidResponseCodesDefault))
					{
					isSuccess = false;
					break;
					}
				}

			return isSuccess;
			}


		/// <summary>
		/// The payload already ends with the CRLF.CRLF terminator added by PrepareMessageData, so
		/// the server replies only after the whole message; the second exchange waits for that 250.
		/// </summary>
		private static bool MailSyncCommandDataMessage(SmtpData smtpData, Stream stream, string messageData, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData)
			{
			// Send:  DATA (initializer) & Receive Response
			transactionData.Append(CommandData);
			var isSuccess = MailSyncCommand(smtpData, stream, CommandDataSendBytes, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.DataInitSendFailure, AvailableSmtpErrorCode.DataInitReceiveTimeout, ValidResponseCodesDataCommand);
			if (isSuccess)
				{
				// Send:  Message Payload & Receive Response
				transactionData.Append(messageData);
				isSuccess = MailSyncCommand(smtpData, stream, messageData, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.MessageSendFailure, AvailableSmtpErrorCode.MessageReceiveTimeout, ValidResponseCodesMessage);
				}

			return isSuccess;
			}


		/// <summary>
		/// Expects 221; MailSync ignores the return value, so a failed QUIT shows only through
		/// smtpData.ErrorCode and MailSync's own result.
		/// </summary>
		private static bool MailSyncCommandQuit(SmtpData smtpData, Stream stream, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData)
			{
			// Send QUIT & Receive Response
			transactionData.Append(CommandQuit);

			return MailSyncCommand(smtpData, stream, CommandQuitSendBytes, receiveBuffer, serverData, transactionData, AvailableSmtpErrorCode.QuitSendFailure, AvailableSmtpErrorCode.QuitReceiveTimeout, ValidResponseCodesQuitCommand);
			}

		/// <summary>
		/// Encodes the command as UTF-8 and delegates; GetBytes throws on a null string, so
		/// greeting reads use the byte[] overload with null instead.
		/// </summary>
		private static bool MailSyncCommand(SmtpData smtpData, Stream stream, string command, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData, AvailableSmtpErrorCode errorCodeFailure, AvailableSmtpErrorCode errorCodeTimeout, string[] validResponseCodes)
			{
			return MailSyncCommand(smtpData, stream, Encoding.UTF8.GetBytes(command), receiveBuffer, serverData, transactionData, errorCodeFailure, errorCodeTimeout, validResponseCodes);
			}

		/// <summary>
		/// A reply is complete once its last line has arrived: a line that ends with a line break
		/// and is not a continuation line such as "250-SIZE".
		/// </summary>
		private static bool IsReplyComplete(string reply)
			{
			if (!reply.EndsWith('\n'))
				{
				return false;
				}
			// Trailing CR/LF is removed before the last line is found, and LastIndexOf returning
			// -1 for a single-line reply makes Substring start at 0: '250-SIZE\r\n250 OK\r\n'
			// yields '250 OK', complete, while '250-SIZE\r\n' yields '250-SIZE', not complete.
			var lastLine = reply.TrimEnd('\r', '\n');
			lastLine = lastLine.Substring(lastLine.LastIndexOf('\n') + 1);
			// A line shorter than four characters has no position for a continuation marker and
			// counts as final.
			return lastLine.Length < 4 || lastLine[3] != '-';
			}

		/// <summary>
		/// Each call performs one write, if any, and reads until the reply's final line arrives,
		/// so a reply longer than the buffer or split across packets is examined whole. A reply is
		/// accepted when it begins with one of the expected codes; a null or empty code list
		/// accepts any non-empty reply.
		/// </summary>
		private static bool MailSyncCommand(SmtpData smtpData, Stream stream, byte[] sendData, byte[] receiveBuffer, StringBuilder serverData, StringBuilder transactionData, AvailableSmtpErrorCode errorCodeFailure, AvailableSmtpErrorCode errorCodeTimeout, string[] validResponseCodes)
			{
			var socketError = SocketError.Success;
			var validResponseCodeCount = null != validResponseCodes 
				? validResponseCodes.Length 
				: 0;

			var isSuccess = false;

			try
				{
				// NOTE: As this is employed "synchronously only", there will be no
				//			pending Receive() calls other than those initiated here
				if (null != sendData)
					{
					// A failing or timed-out write throws and is recorded below with the timeout
					// code, not errorCodeFailure.
					stream.Write(sendData, 0, sendData.Length);
					}

				// Blocking-Call:  Receive
				var receiveLength = stream.Read(receiveBuffer, 0, receiveBuffer.Length);
				// A zero-length first read means the peer closed before replying; with socketError
				// still Success, it is recorded as errorCodeFailure.
				if (0 < receiveLength)
					{ 
					var receiveStr = Encoding.UTF8.GetString(receiveBuffer, 0, receiveLength);
					// Further reads append until the final line arrives; if the peer closes
					// mid-reply the partial text is still checked against the codes.
					while (!IsReplyComplete(receiveStr))
						{
						var moreLength = stream.Read(receiveBuffer, 0, receiveBuffer.Length);
						if (moreLength <= 0)
							{
							break;
							}
						receiveStr += Encoding.UTF8.GetString(receiveBuffer, 0, moreLength);
						}
					// Replies go to both builders: serverData keeps only server text, while
					// transactionData interleaves it with the commands callers appended before
					// calling.
					serverData.Append(receiveStr);
					transactionData.Append(receiveStr);

					// Verify response is acceptable
					if (0 < validResponseCodeCount)
						{
						for (var i = 0; i < validResponseCodeCount; i++)
							{
							if (receiveStr.StartsWith(validResponseCodes[i], StringComparison.Ordinal))
								{
								isSuccess = true;
								break;
								}
							}

						if (!isSuccess)
							{
							HandleSocketError(socketError, smtpData, errorCodeFailure, errorCodeTimeout);
							}
						}
					else
						{
						isSuccess = true;
						}
					}
				else
					{
					HandleSocketError(socketError, smtpData, errorCodeFailure, errorCodeTimeout);
					}
				}
			catch (Exception e)
				{
				if (null != e)
					{
					// Any exception, including a read that exceeds the receive timeout, maps to
					// the step's timeout code.
					smtpData.ErrorCode = errorCodeTimeout;
					}
				}

			// Because success is read from HasError, an error already present from an earlier step
			// makes this return false even for an accepted reply.
			return !smtpData.HasError;
			}

		/// <summary>
		/// Trims surrounding whitespace and ensures the DATA terminator: 'Subject: x\r\n\r\nhi'
		/// gains '\r\n.\r\n', while text ending in '\r\n.' after trimming gains only the closing
		/// '\r\n'.
		/// </summary>
		private static string PrepareMessageData(string messageData)
			{
			var sb = new StringBuilder();

			messageData = messageData.Trim();
			sb.Append(messageData);

			var index = messageData.LastIndexOf("\r\n.");
			if (index != (messageData.Length - 3))
				{
				sb.Append("\r\n.\r\n");
				}
			else
				{
				sb.Append("\r\n");
				}

			return sb.ToString();
			}

		private static bool HasAuthentication(string username, string password)
			{
			return !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
			}

		/// <summary>
		/// Headers end at the first blank line; with none, the whole message is scanned as headers.
		/// 'From: &lt;sender&gt;\r\nTo: &lt;rcpt&gt;\r\n\r\nbody' yields the two header lines.
		/// </summary>
		private static string ExtractMailHeaders(string messageData)
			{
			var pos = messageData.IndexOf("\r\n\r\n");
			var headers = 0 < pos 
				? messageData.Substring(0, pos) 
				: messageData;

			return headers;
			}

		/// <summary>
		/// Only the first From line sets the sender. Every To, Cc and Bcc line adds addresses split
		/// on ';', kept only when EmailUtility.IsValidAddress accepts them, and deduplicated
		/// case-insensitively with the first spelling kept. With no From line the default sender is
		/// used.
		/// </summary>
		private static void ExtractMailFromAndRecipients(string messageHeaders, out string mailFrom, out List<string> listRecipients)
			{
			mailFrom = null;
			listRecipients = null;

			if (string.IsNullOrEmpty(messageHeaders)) return;

			Dictionary<string, bool> uniqueRecipients = null;
			// Splitting on '\n' leaves '\r' at line ends; the Trim calls on captured values remove
			// it.
			var lines = messageHeaders.Split('\n');
			foreach (var line in lines)
				{
				if (null == mailFrom)
					{
					var match = RegexMailFrom.Match(line);
					if (match.Success)
						{
						mailFrom = match.Groups[2].ToString().Trim();
						// continue skips the recipient check for the From line itself.
						continue;
						}
					}

				var match2 = RegexRecipient.Match(line);
				if (match2.Success)
					{
					// The list is created at the first recipient header, so null afterwards means
					// no To, Cc or Bcc line matched at all, which ValidateMessage reports as
					// NoRecipients.
					if (null == listRecipients)
						{
						listRecipients = new List<string>();
						uniqueRecipients = new Dictionary<string, bool>();
						}

					// Format:  (cc|bcc|to): <address@host.com>[;<...>]
					var values = match2.Groups[2].ToString().Trim();
					var chunks = values.Split(';');
					foreach (var chunk in chunks)
						{
						var subValue = chunk.Trim();
						if (EmailUtility.IsValidAddress(subValue))
							{
							// A header listing the same address twice in different letter case
							// adds it once, because both spellings lower-case to one key.
							var key = subValue.ToLowerInvariant();
							if (!uniqueRecipients.ContainsKey(key))
								{
								listRecipients.Add(subValue);
								uniqueRecipients.Add(key, true);
								}
							}
						}
					}
				}

			if (null == mailFrom)
				{
				mailFrom = DefaultMailFrom;
				}
			}


		/// <summary>
		/// Picks the timeout code only for SocketError.TimedOut and the failure code for every
		/// other value.
		/// </summary>
		private static void HandleSocketError(SocketError errorCode, SmtpData smtpData, AvailableSmtpErrorCode errorCodeFailure, AvailableSmtpErrorCode errorCodeTimeout)
			{
			smtpData.ErrorCode = (SocketError.TimedOut == errorCode) 
				? errorCodeTimeout 
				: errorCodeFailure;
			}

		/// <summary>
		/// Computes HMAC-MD5 with the password as key and the decoded challenge as message: keys
		/// over 64 bytes are hashed first, shorter keys are zero-padded to 64, so a 6-byte password
		/// gains 58 zero bytes.
		/// </summary>
		private static byte[] EncryptCramMD5(byte[] keyData, byte[] messageData)
			{
			// NOTE:  Per SMTP Protocol, the key be 64-octets... i.e. BYTES (ASCII/UTF8)
			if (64 < keyData.Length)
				{
				keyData = EncryptMD5.Encrypt(keyData);
				}

			// Pad data to 64 bytes with NULL
			if (keyData.Length < 64)
				{
				var temp = new byte[64];
				Array.Copy(keyData, temp, keyData.Length);
				keyData = temp;
				}

			// p1 is the outer pad (0x5c) and p2 the inner pad (0x36), each XORed byte by byte with
			// the padded key; exchanging them gives a different digest, which the server would
			// reject.
			var p1 = new byte[64];
			var p2 = new byte[64];
			for (var i = 0; i < 64; i++)
				{
				p1[i] = (byte)0x5c;
				p2[i] = (byte)0x36;
				p1[i] ^= keyData[i];
				p2[i] ^= keyData[i];
				}

			// Concatenate Ipad||Challenge
			var ipadChallenge = new byte[64 + messageData.Length];
			Array.Copy(p2, ipadChallenge, 64);
			Array.Copy(messageData, 0, ipadChallenge, 64, messageData.Length);
			// The inner hash over ipad plus challenge feeds the outer hash over opad plus that
			// result; the outer digest is what the caller hex-encodes into the response.
			var hashIpadC = EncryptMD5.Encrypt(ipadChallenge);

			// Concatenate Opad||MD5(Ipad||Challenge)
			var opadIpadChallenge = new byte[64 + hashIpadC.Length];
			Array.Copy(p1, opadIpadChallenge, 64);
			Array.Copy(hashIpadC, 0, opadIpadChallenge, 64, hashIpadC.Length);
			var hashFinal = EncryptMD5.Encrypt(opadIpadChallenge);

			return hashFinal;
			}

	#endregion
		}
	}
