/*
 * Takes queued EmailMessage items from its pool and sends them through either a System.Net.Mail
 * client or a MailKit client, chosen once in the constructor from the override or
 * EmailUtility.EnableMailKit. Send copies each message into one reused MailMessage or MimeMessage
 * under _lockEmail. DoSend then raises OnBeforeSend, sends (or calls the test hook), raises
 * OnAfterSend and runs DoSecondaryChecking. That last step may move later sends between the
 * primary and secondary hosts and resend once on the other host. DoWork drains the pool until it
 * is empty or a send fails, and Initialize must bind the pool first.
 */
#pragma warning disable 436    //NOTE: Disable the 'The type 'MivoRia.Common.Core.ConfigParameter' conflicts with the imported type 'MivoRia.Common.Core.ConfigParameter' warning.

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MimeKit;
using System;
using System.Globalization;
using System.Net;
using System.Net.Mail;
using System.Threading;

namespace MivoRia.Common.Core.Net
{
	/// <summary>
	/// This Job will take a 'EmailMessage' from the Pool and send them using an 'SmtpClient'.
	/// <para />NOTE: By default, this uses the older 'System.Net.Mail.SmtpClient' class; however, this can be changed immediately after construction using the 'EmailUtility.EnableMailKit' property.
	/// </summary>
	public class EmailJob : Job, IDisposable
	{
		#region Public Events																				

		/// <summary>
		/// Raised from a finally block after each send attempt that was not cancelled, including
		/// the one retry on the other host, so handlers may see two calls for one message.
		/// </summary>
		public event EventHandler<EmailEventArgs> OnAfterSend;
		/// <summary>
		/// If a handler sets e.Cancel, the send, OnAfterSend and host switching are all skipped;
		/// e.Success keeps its default of true, so Send reports success and DoWork counts the
		/// message as sent.
		/// </summary>
		public event EventHandler<EmailEventArgs> OnBeforeSend;

		#endregion
		#region Public Properties																			

		/// <summary>
		/// Only the primary System.Net.Mail client is updated here; the MailKit path reads this
		/// value at each Connect to choose StartTls or None, and the secondary client's SSL comes
		/// from EmailUtility.EnableSslSecondary at construction.
		/// </summary>
		public bool EnableSsl
		{
			get { return _enableSsl; }
			set
			{
				_enableSsl = value;
				lock (_lockEmail)
				{
					if (_smtpClientOld != null)
					{
						_smtpClientOld.EnableSsl = _enableSsl;
					}
				}
			}
		}

		public string Host
		{
			get { return _host; }
			set
			{
				lock (_lockEmail)
				{
					// Null or empty values are ignored, so the previous host stays in use; the
					// MailKit path reads _host only when it has to connect.
					if (String.IsNullOrEmpty(value) == false)
					{
						_host = value;
						if (_smtpClientOld != null)
						{
							_smtpClientOld.Host = value;
						}
					}
				}
			}
		}

		public string Password
		{
			// Falls back to EmailUtility.Password when no per-job value is set; a new value
			// reaches the System.Net.Mail client only through UpdateCredentials.
			get { return _password ?? EmailUtility.Password; }
			set { ConfigParameter.SetMember(ref _password, value, 64, "EmailJob.Password", ConfigParameter.SetMemberOptions.None); }
		}

		public string PasswordSecondary
		{
			get { return _passwordSecondary ?? EmailUtility.PasswordSecondary; }
			set { ConfigParameter.SetMember(ref _passwordSecondary, value, 64, "EmailJob.PasswordSecondary", ConfigParameter.SetMemberOptions.None); }
		}

		public int Port
		{
			get { return _port; }
			set
			{
				// The MailKit client uses the new port only on its next Connect, which happens
				// after a disconnect.
				_port = value;
				lock (_lockEmail)
				{
					if (_smtpClientOld != null)
					{
						_smtpClientOld.Port = _port;
					}
				}
			}
		}

		public int PortSecondary
		{
			get { return _portSecondary; }
			set
			{
				_portSecondary = value;
				lock (_lockEmail)
				{
					if (_smtpClientOldSecondary != null)
					{
						_smtpClientOldSecondary.Port = _portSecondary;
					}
				}
			}
		}

		public int Timeout
		{
			get { return _timeoutSec; }
			set
			{
				// The value is validated in seconds, and the clients get milliseconds, so 30
				// becomes 30000; only one primary client is updated, and secondary clients keep
				// their construction timeout.
				_timeoutSec = EmailUtility.ParameterTimeoutSecLimits.Validate(value);
				lock (_lockEmail)
				{
					if (_smtpClientOld != null)
					{
						_smtpClientOld.Timeout = 1000 * _timeoutSec;
					}
					else if (_smtpClientNew != null)
					{
						_smtpClientNew.Timeout = 1000 * _timeoutSec;
					}
				}
			}
		}

		public string UserName
		{
			get
			{
				lock (_lockEmail)
				{
					return _username ?? EmailUtility.UserName;
				}
			}
			set
			{
				lock (_lockEmail)
				{
					ConfigParameter.SetMember(ref _username, value, 64, "EmailJob.UserName", ConfigParameter.SetMemberOptions.None);
				}
			}
		}

		public string UserNameSecondary
		{
			get
			{
				lock (_lockEmail)
				{
					return _usernameSecondary ?? EmailUtility.UserNameSecondary;
				}
			}
			set
			{
				lock (_lockEmail)
				{
					ConfigParameter.SetMember(ref _usernameSecondary, value, 64, "EmailJob.UserNameSecondary", ConfigParameter.SetMemberOptions.None);
				}
			}
		}

		/// <summary>
		/// Used only in log text: checks To, then CC, then Bcc on whichever message object this job
		/// owns, and returns "NA" when all are empty; for MimeKit the address ToString can include
		/// a display name.
		/// </summary>
		public string FirstRecipient
		{
			get
			{
				if (_mailMsg != null)
				{
					if (_mailMsg.To.Count > 0)
					{
						return _mailMsg.To[0].Address;
					}
					if (_mailMsg.CC.Count > 0)
					{
						return _mailMsg.CC[0].Address;
					}
					if (_mailMsg.Bcc.Count > 0)
					{
						return _mailMsg.Bcc[0].Address;
					}
				}
				else
				{
					if (_mimeMessage.To.Count > 0)
					{
						return _mimeMessage.To[0].ToString();
					}
					if (_mimeMessage.Cc.Count > 0)
					{
						return _mimeMessage.Cc[0].ToString();
					}
					if (_mimeMessage.Bcc.Count > 0)
					{
						return _mimeMessage.Bcc[0].ToString();
					}
				}
				return "NA";
			}
		}

		#endregion
		#region Constructors																				

		/// <summary>
		/// Takes every host and port from EmailUtility.
		/// </summary>
		public EmailJob()
			: this(EmailUtility.Host, EmailUtility.Port, EmailUtility.HostSecondary, EmailUtility.PortSecondary)
		{			
		}

		public EmailJob(string host, bool? enableMailKitOverride = null)
			: this(host, EmailUtility.Port, EmailUtility.HostSecondary, EmailUtility.PortSecondary, enableMailKitOverride)
		{			
		}

		public EmailJob(string host, int port, bool? enableMailKitOverride = null)
			: this(host, port, EmailUtility.HostSecondary, EmailUtility.PortSecondary, enableMailKitOverride)
		{			
		}

		public EmailJob(string host, int port, string hostSecondary, int portSecondary, bool? enableMailKitOverride = null)
		{
			_host = host;
			_port = port;
			_hostSecondary = hostSecondary;
			_portSecondary = portSecondary;

			_timeoutSec = EmailUtility.TimeoutSec;
			_enableSsl = EmailUtility.EnableSsl;
			RunFrequencySec = 60;

			// Converts seconds to milliseconds, e.g. a TimeoutSec of 20 gives 20000.
			var oneSecondTimeout = 1000 * _timeoutSec;
			// The per-job override, or else the global setting, picks the client type for both the
			// primary and the secondary.
			if (enableMailKitOverride ?? EmailUtility.EnableMailKit)
			{
				_smtpClientNew = new MailKit.Net.Smtp.SmtpClient() { Timeout = oneSecondTimeout };
				_mimeMessage = new MimeKit.MimeMessage();
			}
			else
			{
				// NOTE: The 'EnableSsl' must be set prior to setting the Credentials.
				// REF: http://stackoverflow.com/questions/7209708/smtpclient-issue-message-credentials-are-valid-but-no-email-in-the-outbox-wit
				_smtpClientOld = new SmtpClient(_host, _port) { Timeout = oneSecondTimeout };
				// This single MailMessage is reused for every send; each Send overwrites it
				// through EmailMessage.CopyTo.
				_mailMsg = new MailMessage();
				_smtpClientOld.EnableSsl = EmailUtility.EnableSsl;
			}
			// With no secondary host no secondary client exists, DoSecondaryChecking returns at
			// once, and every send goes to the primary.
			if (hostSecondary != null)
			{
				if (enableMailKitOverride ?? EmailUtility.EnableMailKit)
				{
					_smtpClientNewSecondary = new MailKit.Net.Smtp.SmtpClient() { Timeout = oneSecondTimeout };
				}
				else
				{
					// The secondary's SSL setting is independent of the EnableSsl property and
					// cannot be changed later through it.
					_smtpClientOldSecondary = new SmtpClient(_hostSecondary, _portSecondary) { Timeout = oneSecondTimeout };
					_smtpClientOldSecondary.EnableSsl = EmailUtility.EnableSslSecondary;
				}
			}
		}

		#endregion
		#region Public Methods																				

		/// <summary>
		/// Returns false when a send failed, leaving the rest of the pool for a later run; returns
		/// true when the pool was drained.
		/// </summary>
		public override bool DoWork()
		{
			var isWorkToDo = true;

			EmailMessage msg;
			var emailsSent = 0;
			do
			{
				// A null result means the pool is empty and ends the loop without a failure.
				msg = _emailJobPool.Dequeue();
				if (msg == null)
				{
					break;
				}

				// Counted before sending, so the message whose send fails is included.
				++emailsSent;

			} while (Send(msg));

			// msg is still set here only when Send returned false, because an empty pool leaves it
			// null.
			if (msg != null)
			{
				isWorkToDo = false;
				msg.IncrementFailures();
				// A failed message goes to the back of the queue until HasTooManyFailures, after
				// which it is dropped.
				if (msg.HasTooManyFailures == false)
				{
					_emailJobPool.Enqueue(msg, enqueueAtFront: false);
				}
			}

			// Disconnects only after a run in which every send succeeded, e.g. three sent then an
			// empty pool; a failed send has already disconnected in DoSendPrivate, and an empty
			// pool at start (0 sent) does nothing.
			if (isWorkToDo && 0 < emailsSent)
			{
				DisconnectSmtpClient();
			}

			return isWorkToDo;
		}

		protected override void Initialize()
		{
			// DoWork uses _emailJobPool directly, so a Pool of any other type throws here before
			// base initialization.
			_emailJobPool = Pool as EmailJobPool;
			if (_emailJobPool == null)
			{
				throw new InvalidOperationException("The EmailJob's 'Pool' was not setup properly, since it's not an 'EmailJobPool'.");
			}
			base.Initialize();
		}

		protected override void Dispose(bool disposing)
		{
			if ((IsDisposed == false) && disposing)
			{
				_mailMsg?.Dispose();
				_mimeMessage?.Dispose();
			}

			base.Dispose(disposing);
		}

		public void UpdateCredentials()
		{
			// Both values are read before taking the lock; either one being null selects default
			// credentials, while empty strings still count as custom ones.
			var passwordTemp = Password;
			var usernameTemp = UserName;
			lock (_lockEmail)
			{
				// NOTE: Default credentials must be set to 'false' for custom credentials to work.
				_smtpClientOld.UseDefaultCredentials = ((usernameTemp == null) || (passwordTemp == null));
				// Works on the System.Net.Mail client; DoSendPrivate calls this once on the first
				// send, so later credential changes need a direct call.
				if (_smtpClientOld.UseDefaultCredentials == false)
				{
					_smtpClientOld.Credentials = new NetworkCredential(usernameTemp, passwordTemp);
				}
				else
				{
					_smtpClientOld.Credentials = CredentialCache.DefaultNetworkCredentials;
				}

				if (_smtpClientOldSecondary != null)
				{
					passwordTemp = PasswordSecondary;
					usernameTemp = UserNameSecondary;
					// NOTE: Default credentials must be set to 'false' for custom credentials to work.
					_smtpClientOldSecondary.UseDefaultCredentials = ((usernameTemp == null) || (passwordTemp == null));
					if (_smtpClientOldSecondary.UseDefaultCredentials == false)
					{
						_smtpClientOldSecondary.Credentials = new NetworkCredential(usernameTemp, passwordTemp);
					}
					else
					{
						_smtpClientOldSecondary.Credentials = CredentialCache.DefaultNetworkCredentials;
					}
				}
			}
		}

		/// <summary>
		/// This sends the specified 'EmailMessage' from the default 'From'.
		/// </summary>
		public bool Send(string subject, string body)
		{
			// Uses the default From and To from EmailUtility, with no CC or BCC and a plain-text
			// body.
			return Send(EmailUtility.From, EmailUtility.To, null, null, subject, body, false, null);
		}

		/// <summary>
		/// This sends the specified 'EmailMessage' with a 'To' recipient that overrides the default 'To' and a 'From' from the default.
		/// </summary>
		public bool Send(string to, string subject, string body)
		{
			return Send(EmailUtility.From, to, null, null, subject, body, false, null);
		}

		/// <summary>
		/// This sends the specified 'EmailMessage' with a 'To' recipient and a 'From' sender.
		/// </summary>
		public bool Send(string from, string to, string subject, string body)
		{
			return Send(from, to, null, null, subject, body, false, null);
		}

		/// <summary>
		/// This sends the specified 'EmailMessage' with a 'To' recipient and a 'From' sender.
		/// <para />NOTE: The boolean 'isBodyHtml' allows distinguishing.
		/// </summary>
		public bool Send(string from, string to, string subject, string body, bool isBodyHtml)
		{
			return Send(from, to, null, null, subject, body, isBodyHtml, null);
		}

		/// <summary>
		/// This sends the specified 'EmailMessage' with 'To/CC/BCC' recipient(s) and a 'From' sender.
		/// <para />NOTE: The boolean 'isBodyHtml' allows distinguishing.
		/// </summary>
		public bool Send(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml)
		{
			return Send(from, to, cc, bcc, subject, body, isBodyHtml, null);
		}

		/// <summary>
		/// This sends the specified 'EmailMessage' with 'To/CC/BCC' recipient(s), a 'From' sender,
		/// and an optional 'bodyHtml'.
		/// <para />NOTE: The boolean 'isBodyHtml' allows distinguishing.
		/// </summary>
		public bool Send(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml, string bodyHtml)
		{
			// Sends right away on the caller's thread without going through the pool.
			EmailMessage msg = new EmailMessage(from, to, cc, bcc, subject, body, isBodyHtml, bodyHtml);
			return Send(msg);
		}

		/// <summary>
		/// This sends the specified 'EmailMessage'.
		/// </summary>
		public bool Send(EmailMessage message)
		{
			// e.Success starts as true, so a message with no recipients returns true without
			// sending or raising events.
			var e = new EmailEventArgs(message);

			// NOTE: The SmtpClient is not thread-safe, so make it safe.
			lock (_lockEmail)
			{
				bool sendEmail = false;
				// Copies the current host choice so DoSecondaryChecking can flip it on the args
				// for the retry without touching _useSecondary.
				e.UseSecondary = _useSecondary;
				if (_mailMsg != null)
				{
					// The shared message object is refilled under the lock, so concurrent Send
					// calls cannot mix their contents.
					message.CopyTo(_mailMsg);
					sendEmail = (EmailUtility.CountRecipients(_mailMsg) > 0);
				}
				else
				{
					message.CopyTo(_mimeMessage);
					sendEmail = (EmailUtility.CountRecipients(_mimeMessage) > 0);
				}
				if (sendEmail)
				{
					DoSend(e, toggleUponFailure: true);
				}
			}

			return e.Success;
		}

		#endregion Public Methods

		#region Private Methods																				

		/// <summary>
		/// Starts from whichever primary client exists; switches only when a System.Net.Mail
		/// secondary exists and either round-robin is on or the time since the primary hit its
		/// failure threshold is within MaxSecondaryTimeSec. For example, with round-robin 0, a
		/// limit of 300 and a threshold 400 seconds ago, the primary is used even though
		/// useSecondary is true.
		/// </summary>
		private object GetSmtpClientObject(bool useSecondary)
		{
			object smtpClientObject = (object)_smtpClientOld ?? _smtpClientNew;
			if ((useSecondary == true) && (_smtpClientOldSecondary != null))
			{
				// NOTE: If round-robin is used, or if consecutive error threshold has not yet been exceeded,
				//		then use the secondary for this send attempt; otherwise, use the primary.
				if ((0 < EmailUtility.RoundRobinCount) || (((DateTime.UtcNow - _startTooManyFailuresUtcPrimary).TotalSeconds) <= EmailUtility.MaxSecondaryTimeSec))
				{
					smtpClientObject = _smtpClientOldSecondary ?? (object)_smtpClientNewSecondary;
				}
			}
			// Stored so DisconnectSmtpClient closes the client that was actually used.
			_smtpClientObjectMostRecentlyUsed = smtpClientObject;
			return smtpClientObject;
		}

		private void DoSend(EmailEventArgs e, bool toggleUponFailure)
		{
			if (OnBeforeSend != null)
			{
				OnBeforeSend(this, e);
				if (e.Cancel == true) return;
			}
			// A test hook, when set, replaces the real send; the events and host checking still
			// run around it.
			Action<EmailEventArgs> sendEmailTemp = EmailUtility.SendEmailForTest ?? DoSendPrivate;
			try
			{
				sendEmailTemp(e);
			}
			finally
			{
				OnAfterSend?.Invoke(this, e);
				DoSecondaryChecking(e, toggleUponFailure);
			}
		}

		private void DoSendPrivate(EmailEventArgs e)
		{
			Logger log = Log as Logger;
			var smtpClientObject = GetSmtpClientObject(e.UseSecondary);
			var hostTemp = _host;
			var portTemp = _port;
			var usernameTemp = UserName;
			var passwordTemp = Password;
			// Host, port and credentials switch to the secondary's values from the flag, and they
			// feed the MailKit Connect and the log text.
			if (e.UseSecondary == true)
			{
				hostTemp = _hostSecondary;
				portTemp = _portSecondary;
				usernameTemp = UserNameSecondary;
				passwordTemp = PasswordSecondary;
			}

			// Set to false before the try so any exception leaves the send marked as failed.
			e.Success = false;
			try
			{
				var smtpClientOld = smtpClientObject as SmtpClient;
				if (smtpClientOld != null)
				{
					// REF: http://stackoverflow.com/questions/7209708/smtpclient-issue-message-credentials-are-valid-but-no-email-in-the-outbox-wit
					// Credentials are applied only on the first send; later changes to user
					// name or password need a direct UpdateCredentials call.
					if (_isFirstJob == true)
					{
						UpdateCredentials();
						_isFirstJob = false;
					}

					// REF: https://msdn.microsoft.com/en-us/library/system.net.mail.sendcompletedeventargs.error(v=vs.110).aspx
					smtpClientOld.Send(_mailMsg);
				}
				else
				{
					var smtpClientNew = smtpClientObject as MailKit.Net.Smtp.SmtpClient;
					if (smtpClientNew != null)
					{
						// REF: http://mimekit.net/docs/html/T_MailKit_Net_Smtp_SmtpClient.htm
						if (smtpClientNew.IsConnected == false)
						{
							// The MailKit connection stays open across sends until
							// DisconnectSmtpClient runs, so a new Connect happens only after a
							// failure or a completed DoWork run.
							smtpClientNew.Connect(hostTemp, portTemp, this.EnableSsl ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.None);
						}

						// Authenticates only when both values are non-empty and only once per
						// connection.
						if ((string.IsNullOrEmpty(usernameTemp) == false) && (string.IsNullOrEmpty(passwordTemp) == false) && (smtpClientNew.IsAuthenticated == false))
						{
							smtpClientNew.Authenticate(usernameTemp, passwordTemp);
						}

						smtpClientNew.Send(_mimeMessage);
					}
				}

				e.Success = true;
			}
			catch (SmtpException exSmtp)
			{
				// The error is logged without the stack-trace option; the exception is handled
				// here, so e.Success stays false.
				log?.Error(string.Format(CultureInfo.InvariantCulture, "SmtpException - {0} (host=\"{1}\", port={2}, code={3}, 1st-recipient=\"{4}\")",
					exSmtp.Message, hostTemp, portTemp, exSmtp.StatusCode, FirstRecipient), log.OptionsError & ~Interfaces.Core.LoggerOptions.StackTrace);
			}
			catch (MailKit.Net.Smtp.SmtpCommandException exSmtp)
			{
				log?.Error(string.Format(CultureInfo.InvariantCulture, "SmtpException - {0} (host=\"{1}\", port={2}, code={3}, 1st-recipient=\"{4}\")",
					exSmtp.Message, hostTemp, portTemp, exSmtp.StatusCode, FirstRecipient), log.OptionsError & ~Interfaces.Core.LoggerOptions.StackTrace);
			}
			catch (Exception ex)
			{
				log?.Error(string.Format(CultureInfo.InvariantCulture, "{0} - {1} (host=\"{2}\", port={3}, 1st-recipient=\"{4}\")",
					ex.GetType().Name, ex.Message, hostTemp, portTemp, FirstRecipient), log.OptionsError & ~Interfaces.Core.LoggerOptions.StackTrace);
			}
			finally
			{
				// Dropping the connection after a failure makes the next MailKit send reconnect
				// from scratch.
				if (e.Success == false)
				{
					DisconnectSmtpClient();
				}
			}
		}

		private void DisconnectSmtpClient()
		{
			// Does nothing when the System.Net.Mail client was used most recently; disconnect
			// errors are logged as warnings and not rethrown.
			MailKit.Net.Smtp.SmtpClient smtpClientNew = _smtpClientObjectMostRecentlyUsed as MailKit.Net.Smtp.SmtpClient;
			if (smtpClientNew != null)
			{
				try
				{
					smtpClientNew.Disconnect(true);
				}
				catch (Exception ex)
				{
					Log?.Warn(Logger.GetExceptionMessage(ex, null, true, true));
				}
			}
		}

		/// <summary>
		/// This encapsulates the logic for checking consecutive failures, maintaining round-robin send counter, as well as resending upon consecutive failures.
		/// </summary>
		private void DoSecondaryChecking(EmailEventArgs e, bool toggleUponFailure)
		{
			// Jobs without a System.Net.Mail secondary never switch hosts or retry.
			if (_smtpClientOldSecondary == null)
			{
				return;
			}

			// With round-robin N greater than 0, N successes on one host move sends to the other,
			// e.g. N=2 gives P,P,S,S,P; any failure switches at once and resets that host's
			// counter.
			int roundRobinCountTemp = EmailUtility.RoundRobinCount;
			bool toggleUponFailureTemp = false;
			if (e.Success == true)
			{
				if (_useSecondary == false)
				{
					// With round-robin off, a success clears the consecutive-failure count of the
					// host in use.
					if (roundRobinCountTemp == 0)
					{
						_consecutiveFailuresPrimary = 0;
					}
					else if (++_roundRobinCounterPrimary >= roundRobinCountTemp)
					{
						_roundRobinCounterPrimary = 0;

						_useSecondary = true;
					}
				}
				else
				{
					if (roundRobinCountTemp == 0)
					{
						_consecutiveFailuresSecondary = 0;
					}
					else if (++_roundRobinCounterSecondary >= roundRobinCountTemp)
					{
						_roundRobinCounterSecondary = 0;

						_useSecondary = false;
					}
				}
			}
			else
			{
				if (_useSecondary == false)
				{
					if (roundRobinCountTemp == 0)
					{
						// With ConsecutiveFailuresToSwitchHosts of 3, the third failure in a row
						// on the primary switches to the secondary and stamps the time that
						// GetSmtpClientObject measures against.
						if (++_consecutiveFailuresPrimary >= EmailUtility.ConsecutiveFailuresToSwitchHosts)
						{
							_consecutiveFailuresPrimary = 0;
							_useSecondary = true;
							if (toggleUponFailure) toggleUponFailureTemp = true;

							_startTooManyFailuresUtcPrimary = DateTime.UtcNow;
						}
					}
					else
					{
						_roundRobinCounterPrimary = 0;
						_useSecondary = true;
						if (toggleUponFailure) toggleUponFailureTemp = true;
					}
				}
				else
				{
					if (roundRobinCountTemp == 0)
					{
						if (++_consecutiveFailuresSecondary >= EmailUtility.ConsecutiveFailuresToSwitchHosts)
						{
							_consecutiveFailuresSecondary = 0;
							_useSecondary = false;
							if (toggleUponFailure) toggleUponFailureTemp = true;
						}
					}
					else
					{
						_roundRobinCounterSecondary = 0;
						_useSecondary = false;
						if (toggleUponFailure) toggleUponFailureTemp = true;
					}
				}

				// The retry passes toggleUponFailure false, so one message is resent at most once,
				// and the nested call's result replaces e.Success that Send returns.
				if (toggleUponFailureTemp)
				{
					// _useSecondary has already flipped, so the nested DoSecondaryChecking credits
					// or charges the host that the retry actually used.
					e.UseSecondary = !e.UseSecondary;
					DoSend(e, toggleUponFailure: false);
				}
			}
		}

		#endregion
		#region Private Fields																				
		
		private bool _enableSsl;
		/// <summary>
		/// Marks that UpdateCredentials has not yet run for the System.Net.Mail client.
		/// </summary>
		private bool _isFirstJob = true;
		/// <summary>
		/// The host choice for the next send, kept across calls and changed only inside the lock
		/// held by Send.
		/// </summary>
		private bool _useSecondary;
		/// <summary>
		/// Starts at DateTime.MinValue, so until the primary first hits its failure threshold the
		/// elapsed time is huge and round-robin alone can select the secondary.
		/// </summary>
		private DateTime _startTooManyFailuresUtcPrimary;
		private EmailJobPool _emailJobPool;
		private int _port;
		private int _portSecondary;
		private int _consecutiveFailuresPrimary;
		private int _consecutiveFailuresSecondary;
		private int _roundRobinCounterPrimary;
		private int _roundRobinCounterSecondary;
		private int _timeoutSec = EmailUtility.ParameterTimeoutSecLimits.DefaultInt;
		private MimeKit.MimeMessage _mimeMessage;
		private MailMessage _mailMsg;
		/// <summary>
		/// Guards the clients, the shared message objects and the switching counters, because the
		/// clients are used from whichever thread calls Send.
		/// </summary>
		private object _lockEmail = new object();
		private object _smtpClientObjectMostRecentlyUsed;
		private MailKit.Net.Smtp.SmtpClient _smtpClientNew;
		private MailKit.Net.Smtp.SmtpClient _smtpClientNewSecondary;
		private SmtpClient _smtpClientOld;
		private SmtpClient _smtpClientOldSecondary;
		private string _host;
		private string _hostSecondary;
		private string _password;
		private string _passwordSecondary;
		private string _username;
		private string _usernameSecondary;

		#endregion
	}
}

#pragma warning restore 436
