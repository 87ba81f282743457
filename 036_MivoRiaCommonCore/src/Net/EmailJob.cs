/*
 * Sends email over SMTP through either System.Net.Mail or MailKit, with the library picked once in
 * the constructor, and can use an optional secondary host for failover or round-robin. As a pooled
 * job, DoWork drains messages from its EmailJobPool and passes each to Send. Send copies the
 * message into one reused MailMessage or MimeMessage under _lockEmail and calls DoSend. DoSend
 * raises OnBeforeSend, sends through a test hook or DoSendPrivate, then raises OnAfterSend and
 * lets DoSecondaryChecking update the host choice and possibly retry once on the other host. The
 * host choice and the failure and round-robin counters persist across sends in instance fields,
 * and Initialize must run first so the pool is set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml.Serialization;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;

namespace MivoRia.Common.Core.Net
{
	public class EmailJob : Job
    {
		// ---------------------------------------------------------------------------------------------
		// Events
		// ---------------------------------------------------------------------------------------------
		public event System.EventHandler<EmailEventArgs> OnAfterSend;
		public event System.EventHandler<EmailEventArgs> OnBeforeSend;

		// ---------------------------------------------------------------------------------------------
        // private members
		// ---------------------------------------------------------------------------------------------
		private bool _enableSsl;
		/// <summary>
		/// Makes DoSendPrivate call UpdateCredentials only before the first System.Net.Mail send;
		/// later sends reuse the credentials already set on the clients.
		/// </summary>
		private bool _isFirstJob							= true;
		/// <summary>
		/// Current host choice carried between sends; Send copies it into each EmailEventArgs, and
		/// DoSecondaryChecking flips it.
		/// </summary>
		private bool _useSecondary;
		private int _timeoutSec								= EmailUtility.ParameterTimeoutSecLimits.DefaultInt;
		/// <summary>
		/// Time the primary last reached the consecutive-failure limit; in failover mode
		/// GetSmtpClientObject honors the secondary only while fewer than
		/// EmailUtility.MaxSecondaryTimeSec seconds have passed since then.
		/// </summary>
		private System.DateTime _startTooManyFailuresUtcPrimary;
		private EmailJobPool _emailJobPool;
		private int _port;
		private int _portSecondary;
        /// <summary>
        /// Failover-mode counts of consecutive failed sends per host, reset on success or when they
        /// reach EmailUtility.ConsecutiveFailuresToSwitchHosts.
        /// </summary>
        private int _consecutiveFailuresPrimary;
        private int _consecutiveFailuresSecondary;
        /// <summary>
        /// Round-robin counts of successful sends on each host since the last switch.
        /// </summary>
        private int _roundRobinCounterPrimary;
        private int _roundRobinCounterSecondary;
        /// <summary>
        /// One message object per job, overwritten by each Send; only the one matching the chosen
        /// library is created, and the other stays null.
        /// </summary>
        private MimeKit.MimeMessage _mimeMessage;
		private MailMessage _mailMsg;
		/// <summary>
		/// Guards the clients, the shared message object and the user name fields; Send holds it
		/// for the whole send, including any retry.
		/// </summary>
		private object _lockEmail							= new object();
        /// <summary>
        /// Remembered so DisconnectSmtpClient closes the client that actually sent, which may be
        /// the primary even when the secondary was requested.
        /// </summary>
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

		// ---------------------------------------------------------------------------------------------
		// public properties
		// ---------------------------------------------------------------------------------------------
		public bool EnableSsl
        {
            get { return _enableSsl; }
            set 
            { 
                _enableSsl = value;
                // Only the primary System.Net.Mail client is updated; MailKit reads EnableSsl at
                // each connect, and the secondary client keeps the value from
                // EmailUtility.EnableSslSecondary.
                lock (_lockEmail)
                {
                    if (_smtpClientOld != null) _smtpClientOld.EnableSsl = _enableSsl;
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
                    // Null or empty values are ignored, so the field and the client keep their
                    // current host; the MailKit path reads the field at each connect.
                    if (!string.IsNullOrEmpty(value))
                    {
                        _host = value;
                        if (_smtpClientOld != null) _smtpClientOld.Host = value;
                    }
                }
			}
		}
        public string Password
        {
            // While the field is null, the global EmailUtility value is returned instead.
            get { return (_password ?? EmailUtility.Password); }
            set { ConfigParameter.SetMember(ref _password, value, 64, "EmailJob.Password"); }
        }
        public string PasswordSecondary
        {
            get { return (_passwordSecondary ?? EmailUtility.PasswordSecondary); }
            set { ConfigParameter.SetMember(ref _passwordSecondary, value, 64, "EmailJob.PasswordSecondary"); }
        }
        public int Port
        {
            get { return _port; }
            set 
            { 
                _port = value;
                lock (_lockEmail)
                {
                    if (_smtpClientOld != null) _smtpClientOld.Port = _port;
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
                    if (_smtpClientOldSecondary != null) _smtpClientOldSecondary.Port = _portSecondary;
                }
            }
        }
        public int Timeout
        {
            get { return _timeoutSec; }
            set
            {
                // The value is validated against EmailUtility limits and stored in seconds, then
                // applied to a client in milliseconds, e.g. 30 becomes 30000; only one primary
                // client is updated.
                _timeoutSec = EmailUtility.ParameterTimeoutSecLimits.Validate(value);
                lock (_lockEmail)
                {
                    if (_smtpClientOld != null) _smtpClientOld.Timeout = (1000 * _timeoutSec);                    
                    else if (_smtpClientNew != null) _smtpClientNew.Timeout = (1000 * _timeoutSec);
                }
            }
        }
        public string UserName
        {
            get
            {
                // Read and written under the same lock that Send holds, because DoSendPrivate and
                // UpdateCredentials read it while sending.
                lock (_lockEmail) { return (_username ?? EmailUtility.UserName); }
            }
            set
            {
                lock (_lockEmail) { ConfigParameter.SetMember(ref _username, value, 64, "EmailJob.UserName"); }
            }
        }
        public string UserNameSecondary
        {
            get
            {
                lock (_lockEmail) { return (_usernameSecondary ?? EmailUtility.UserNameSecondary); }
            }
            set
            {
                lock (_lockEmail) { ConfigParameter.SetMember(ref _usernameSecondary, value, 64, "EmailJob.UserNameSecondary"); }
            }
        }

        /// <summary>
        /// Returns the address of the first recipient (to, cc, bcc) in the underlying address list, otherwise 'NA'.
        /// </summary>
        public string FirstRecipient
        {
            get
            {
                if (_mailMsg != null)
                {
                    // Checks To, then CC, then Bcc, and returns the first address of the first
                    // non-empty list; the send-failure log lines use it.
                    return ((0 < _mailMsg.To.Count) ? _mailMsg.To[0].Address : ((0 < _mailMsg.CC.Count) ? _mailMsg.CC[0].Address :
                        ((0 < _mailMsg.Bcc.Count) ? _mailMsg.Bcc[0].Address : "NA")));
                }
                else
                {
                    // MailKit path; the address is rendered with ToString, which can include a
                    // display name.
                    return ((0 < _mimeMessage.To.Count) ? _mimeMessage.To[0].ToString() : ((0 < _mimeMessage.Cc.Count) ? _mimeMessage.Cc[0].ToString() :
                        ((0 < _mimeMessage.Bcc.Count) ? _mimeMessage.Bcc[0].ToString() : "NA")));
                }
            }
        }

		// ---------------------------------------------------------------------------------------------
		// ctors, initialization
		// ---------------------------------------------------------------------------------------------
		public EmailJob() : this(EmailUtility.Host, EmailUtility.Port, EmailUtility.HostSecondary, EmailUtility.PortSecondary) { }
		public EmailJob(string host, bool? enableMailKitOverride = null) : this(host, EmailUtility.Port, EmailUtility.HostSecondary, EmailUtility.PortSecondary, enableMailKitOverride) { }
		public EmailJob(string host, int port, bool? enableMailKitOverride = null) : this(host, port, EmailUtility.HostSecondary, EmailUtility.PortSecondary, enableMailKitOverride) { }
		/// <summary>
		/// Builds clients for one library only: enableMailKitOverride decides, and when it is null,
		/// EmailUtility.EnableMailKit decides.
		/// </summary>
		public EmailJob(string host, int port, string hostSecondary, int portSecondary, bool? enableMailKitOverride = null)
        {            
            _host = host;
            _port = port;
            _hostSecondary = hostSecondary;
            _portSecondary = portSecondary;
            _timeoutSec = EmailUtility.TimeoutSec;
            _enableSsl = EmailUtility.EnableSsl;

            this.RunFrequencySec = 60;
			// Timeout is configured in seconds but the clients take milliseconds, so 30 s gives
			// 30000.
			int timeoutMs = (_timeoutSec * 1000);                        
            if (enableMailKitOverride ?? (EmailUtility.EnableMailKit))
            {
                _smtpClientNew = new MailKit.Net.Smtp.SmtpClient() { Timeout = timeoutMs };
                _mimeMessage = new MimeKit.MimeMessage();
            }
            else
            {
                // The System.Net.Mail client binds host and port now; MailKit gets them at Connect
                // time in DoSendPrivate.
                _smtpClientOld = new SmtpClient(_host, _port) { Timeout = timeoutMs };
                _mailMsg = new MailMessage();
                _smtpClientOld.EnableSsl = EmailUtility.EnableSsl;
            }

            // No secondary client is made when hostSecondary is null, which leaves host switching
            // in DoSecondaryChecking off.
            if (hostSecondary != null)
            {
                // The secondary follows enableMailKitOverride, or else the global MailKit setting,
                // like the primary, so both hosts use the same library.
                if (enableMailKitOverride ?? EmailUtility.EnableMailKit)
                {
                    _smtpClientNewSecondary = new MailKit.Net.Smtp.SmtpClient() { Timeout = timeoutMs };
                }
                else
                {
                    _smtpClientOldSecondary = new SmtpClient(_hostSecondary, _portSecondary) { Timeout = timeoutMs };
                    _smtpClientOldSecondary.EnableSsl = EmailUtility.EnableSslSecondary;
                }
            }
        }      
        
		/// <summary>
		/// Sends queued messages until the queue is empty or a send fails; a failed message gets
		/// its failure count raised and is queued again unless HasTooManyFailures, and the loop
		/// stops so the rest wait for a later run.
		/// </summary>
		public override bool DoWork()
		{
            bool ok = true;
            EmailMessage message;
            int jobsDone = 0;
            while (true)
            {
                message = _emailJobPool.Dequeue();
                if (message != null)
                {
                    ++jobsDone;
                    if (!Send(message))
                    {
                        ok = false;
                        message.IncrementFailures();
                        if (!message.HasTooManyFailures) _emailJobPool.Enqueue(message, false);                        
                        break;
                    }
                }
                else break;
            }
            // The connection is closed only after a fully successful batch; DoSendPrivate already
            // disconnects after a failure, and an empty run has nothing to close.
            if ((ok) && (0 < jobsDone))
            {
                DisconnectSmtpClient();
            }
            return (ok);
		}
		protected override void Initialize()
		{
			// DoWork dequeues from this pool, so any pool that is not an EmailJobPool fails here
			// at initialization.
			_emailJobPool = this.Pool as EmailJobPool;
			if (_emailJobPool == null) throw new System.InvalidOperationException("The EmailJob's 'Pool' was not setup properly, since it's not an 'EmailJobPool'.");
			base.Initialize();
		}
		protected override void Dispose(bool disposing)
		{
			// Only the message objects are disposed here.
			if (!this.IsDisposed && disposing)
			{
				if (_mailMsg != null)
				{
					_mailMsg.Dispose();
				}

				if (_mimeMessage != null)
				{
					_mimeMessage.Dispose();
				}
			}
			base.Dispose(disposing);
		}
        public void UpdateCredentials()
        {
            string password = this.Password;
            string username = this.UserName;

            lock (_lockEmail)
            {
                // Uses default network credentials when either the user name or the password is
                // null; the secondary client, when present, gets its own pair the same way.
                _smtpClientOld.UseDefaultCredentials = (username == null || password == null);
                if (!_smtpClientOld.UseDefaultCredentials) _smtpClientOld.Credentials = new NetworkCredential(username, password);
                else _smtpClientOld.Credentials = CredentialCache.DefaultNetworkCredentials;

                if (_smtpClientOldSecondary != null)
                {
                    password = this.PasswordSecondary;
                    username = this.UserNameSecondary;
                    _smtpClientOldSecondary.UseDefaultCredentials = (username == null || password == null);
                    if (!_smtpClientOldSecondary.UseDefaultCredentials) _smtpClientOldSecondary.Credentials = new NetworkCredential(username, password);
                    else _smtpClientOldSecondary.Credentials = CredentialCache.DefaultNetworkCredentials;                    
                }
            }
		}

        // --------------------------------------
		// Send(..)
		// --------------------------------------
        public bool Send(string subject, string body)
		{
            // The shorter overloads fill the sender, and here also the recipient, from
            // EmailUtility, and leave cc, bcc and bodyHtml null with a plain-text body.
            return Send(EmailUtility.From, EmailUtility.To, null, null, subject, body, false, null);
        }
        public bool Send(string to, string subject, string body)
        {
            return Send(EmailUtility.From, to, null, null, subject, body, false, null);
        }
        public bool Send(string from, string to, string subject, string body)
        {
            return Send(from, to, null, null, subject, body, false, null);
        }
        public bool Send(string from, string to, string subject, string body, bool isBodyHtml)
        {
            return Send(from, to, null, null, subject, body, isBodyHtml, null);
        }
        public bool Send(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml)
        {
            return Send(from, to, cc, bcc, subject, body, isBodyHtml, null);		
        }
		public bool Send(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml, string bodyHtml)
		{
			// Wraps the parts in an EmailMessage, so every overload goes through the same path.
			EmailMessage msg = new EmailMessage(from, to, cc, bcc, subject, body, isBodyHtml, bodyHtml);
			return Send(msg);
		}
		public bool Send(EmailMessage message)
		{
			// The args start with the job's current host choice and carry the result back; a retry
			// on the other host reuses the same args.
			EmailEventArgs e = new EmailEventArgs(message);
			e.UseSecondary = _useSecondary;

			lock (_lockEmail)
			{
				bool haveRecipients = false;
                if (_mailMsg != null)
                {
                    // The shared message object is overwritten under the lock, so concurrent Send
                    // calls cannot mix their contents.
                    message.CopyTo(_mailMsg);
                    haveRecipients = 0 < EmailUtility.CountRecipients(_mailMsg);
                }
                else
                {
                    message.CopyTo(_mimeMessage);
                    haveRecipients = 0 < EmailUtility.CountRecipients(_mimeMessage);
                }
                
				// When no recipients are counted, nothing is sent and no events are raised; the
				// return value is whatever Success the new args hold.
				if (haveRecipients) DoSend(e, true);
			}

			return e.Success;
        }

        // --------------------------------------
        // (other)
        // --------------------------------------
        private object GetSmtpClientObject(bool useSecondary)
        {
            // Primary by default: whichever of the two primary clients exists.
            var smtpClientObject = (object)_smtpClientOld ?? _smtpClientNew;
            // The secondary is used only when a System.Net.Mail secondary exists and either
            // round-robin is on or the primary failed over within MaxSecondaryTimeSec; e.g. with
            // round-robin off, a limit of 600 and a switch 700 s ago, the primary client is
            // returned even though the secondary was requested.
            if (useSecondary && (_smtpClientOldSecondary != null) && 
                ((0 < EmailUtility.RoundRobinCount) || ((System.DateTime.UtcNow - _startTooManyFailuresUtcPrimary).TotalSeconds <= EmailUtility.MaxSecondaryTimeSec)))
            {
                smtpClientObject = (object)_smtpClientOldSecondary ?? _smtpClientNewSecondary;
            }
            _smtpClientObjectMostRecentlyUsed = smtpClientObject;
            return (smtpClientObject);
        }
        private void DoSend(EmailEventArgs e, bool toggleUponFailure)
        {
            // A handler can set Cancel to skip the send; OnAfterSend and the host checking are
            // then skipped too.
            if (OnBeforeSend != null)
            {
                OnBeforeSend(this, e);
                if (e.Cancel) return;
            }

            // When EmailUtility.SendEmailForTest is set, that delegate replaces the real send.
            System.Action<EmailEventArgs> sender = EmailUtility.SendEmailForTest ?? DoSendPrivate;
            try 
            { 
                sender(e); 
            }
            finally 
            {
                // Runs even when the sender throws, so listeners and host counters see every
                // attempt; DoSecondaryChecking may re-enter DoSend for one retry.
                OnAfterSend?.Invoke(this, e);
                DoSecondaryChecking(e, toggleUponFailure);
            }
        }
		private void DoSendPrivate(EmailEventArgs e)
		{
			Logger log = this.Log as Logger;

            // Host, port and credentials follow e.UseSecondary, but the client object may still be
            // the primary one, as decided in GetSmtpClientObject.
            object smtpClientObject = GetSmtpClientObject(e.UseSecondary);
            string host = _host;
            int port = _port;
            string username = this.UserName;
            string password = this.Password;
            if (e.UseSecondary)
            {
                host = _hostSecondary;                
                port = _portSecondary;
                username = this.UserNameSecondary;
                password = this.PasswordSecondary;
            }

			e.Success = false;
			try
			{
                SmtpClient smtpClientOld = smtpClientObject as SmtpClient;
                if (smtpClientOld != null)
                {
                    // - Old SMTP does not need credentials updated for all tries, just the very 1st thing (connect), so if it works the 1st time, we keep using it as it is
                    if (_isFirstJob) { UpdateCredentials(); _isFirstJob = false; }
                    smtpClientOld.Send(_mailMsg);
                }
                else
                {
                    var smtpClientNew = smtpClientObject as MailKit.Net.Smtp.SmtpClient;
                    if (smtpClientNew != null)
                    {
                        // The MailKit connection is kept between sends. It connects with STARTTLS
                        // when EnableSsl is true and without encryption otherwise, and it
                        // authenticates only when both user name and password are non-empty.
                        if (!smtpClientNew.IsConnected) smtpClientNew.Connect(host, port, this.EnableSsl ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.None);
                        if (!smtpClientNew.IsAuthenticated && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password)) smtpClientNew.Authenticate(username, password);
                        smtpClientNew.Send(_mimeMessage);
                    }
                }
				// Reached only when no exception was thrown.
				e.Success = true;
			}
			catch (SmtpException ex) // - Catch a more specific before a less specific
			{
				// The SendEmail flag is masked out of the error options for this entry, so a
				// failing mail path is not used to report its own failure.
				log?.Error(FormattableString.Invariant($"SmtpException - {ex.Message} (host=\"{host}\", port={port}, code={ex.StatusCode}, 1st-recipient=\"{this.FirstRecipient}\")"), log.OptionsError & ~LoggerOptions.SendEmail);
			}
            catch (MailKit.Net.Smtp.SmtpCommandException ex)
            {
                log?.Error(FormattableString.Invariant($"SmtpException - {ex.Message} (host=\"{host}\", port={port}, code={ex.StatusCode}, 1st-recipient=\"{this.FirstRecipient}\")"), log.OptionsError & ~LoggerOptions.SendEmail);
            }
			catch (Exception ex)
			{
				// Any other exception is logged with its type name, since it carries no SMTP
				// status code.
				log?.Error(FormattableString.Invariant($"{ex.GetType().Name} - {ex.Message} (host=\"{host}\", port={port}, 1st-recipient=\"{this.FirstRecipient}\")"), log.OptionsError & ~LoggerOptions.SendEmail);
			}
			finally
			{
                // A failed MailKit connection is dropped, so the next attempt reconnects and
                // authenticates again.
                if (!e.Success) DisconnectSmtpClient();
            }
		}
        private void DisconnectSmtpClient()
        {
            // Only a MailKit client is disconnected here; a System.Net.Mail client is left as it
            // is.
            var smtpClientNew = _smtpClientObjectMostRecentlyUsed as MailKit.Net.Smtp.SmtpClient;
            if (smtpClientNew != null)
            {
                // Disconnect(true) sends QUIT first; errors are only logged as warnings because
                // the send result is already decided.
                try { smtpClientNew.Disconnect(true); }
                // Don't care, but let it be debugged in non-public
                catch (Exception ex) { this.Log?.Warn(Logger.GetExceptionMessage(ex, null, true, true)); }
            }
        }
        private void DoSecondaryChecking(EmailEventArgs e, bool toggleUponFailure)
        {
            // Switching needs a System.Net.Mail secondary client; without one, _useSecondary stays
            // false and every send uses the primary host.
            if (_smtpClientOldSecondary == null) return;

            // A RoundRobinCount above zero alternates hosts after that many successes; zero means
            // failover, which switches only after repeated failures.
            int roundRobinCount = EmailUtility.RoundRobinCount;
            bool toggleSend = false;

            // Success
            if (e.Success)
            {
                if (!_useSecondary)
                {
                    if (roundRobinCount == 0) { _consecutiveFailuresPrimary = 0; }
                    else
                    {
                        // Example with RoundRobinCount 3: the third success on the primary resets
                        // its counter and moves the next send to the secondary.
                        if (++_roundRobinCounterPrimary >= roundRobinCount)
                        {
                            _roundRobinCounterPrimary = 0;
                            _useSecondary = true;
                        }
                    }                    
                }
                else
                {
                    // In failover mode a success on the secondary only clears its failure count,
                    // so the job stays on the secondary until that host fails enough times.
                    if (roundRobinCount == 0) { _consecutiveFailuresSecondary = 0; }
                    else
                    {
                        if (++_roundRobinCounterSecondary >= roundRobinCount)
                        {
                            _roundRobinCounterSecondary = 0;
                            _useSecondary = false;
                        }
                    }
                }
            }
            // Failure
            else
            {
                if (!_useSecondary)
                {
                    if (roundRobinCount == 0)
                    {
                        // Example with ConsecutiveFailuresToSwitchHosts 3: the first two primary
                        // failures keep the primary. The third resets the count, switches to the
                        // secondary and stamps the time for GetSmtpClientObject, and on a first
                        // attempt it also retries the message there.
                        if (++_consecutiveFailuresPrimary >= EmailUtility.ConsecutiveFailuresToSwitchHosts)
                        {
                            _consecutiveFailuresPrimary = 0;
                            _useSecondary = true;
                            if (toggleUponFailure) toggleSend = true;
                            _startTooManyFailuresUtcPrimary = System.DateTime.UtcNow;
                        }
                    }
                    else
                    {
                        // In round-robin mode a single failure switches hosts at once and restarts
                        // the count.
                        _roundRobinCounterPrimary = 0;
                        _useSecondary = true;
                        if (toggleUponFailure) toggleSend = true;
                    }
                }
                else
                {
                    if (roundRobinCount == 0)
                    {
                        if (++_consecutiveFailuresSecondary >= EmailUtility.ConsecutiveFailuresToSwitchHosts)
                        {
                            _consecutiveFailuresSecondary = 0;
                            _useSecondary = false;
                            if (toggleUponFailure) toggleSend = true;
                        }
                    }
                    else
                    {
                        _roundRobinCounterSecondary = 0;
                        _useSecondary = false;
                        if (toggleUponFailure) toggleSend = true;
                    }
                }

                // toggleUponFailure is true only on the first attempt, so the retry passes false
                // and a message is tried on at most two hosts per Send.
                if (toggleSend)
                {
                    // Flips the args instead of reading _useSecondary, which at this point already
                    // names the other host.
                    e.UseSecondary = !e.UseSecondary;
                    DoSend(e, false);
                }
            }
        }       
	}
}
