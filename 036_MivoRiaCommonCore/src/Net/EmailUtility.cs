using System;
using System.Net.Mail;
using System.Text;
using System.Threading;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;

using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.Utils;

namespace MivoRia.Common.Core.Net
{
#pragma warning disable 1591        // disable warnings about missing comments
    #region Main EmailUtility Class

    /// <summary>
    /// A sample utility for sending email either synchronously or asynchronously in the background.
    /// </summary>
    public class EmailUtility
    : IDisposable
    {
        #region Constructors and Destructors

        /// <summary>
        /// Instantiates a new email-message.
        /// </summary>
        public EmailUtility()
        : this(_host, _port)
        {
        }

        /// <summary>
        /// Instantiates a new email-message using the given output-log.
        /// </summary>
        /// <param name="log">The output-log to use for logging info/error messages.</param>
        public EmailUtility(ILogger log)
        : this(_host, _port, log, null, null)
        {
        }

        /// <summary>
        /// Instantiates a new email-message using the given output-log.
        /// </summary>
        /// <param name="log">The output-log to use for logging info/error messages.</param>
        /// <param name="cacheFileName">The file-name to use for persisting unsent email-messages.</param>
        public EmailUtility(ILogger log, string cacheFileName)
        : this(_host, _port, log, cacheFileName, null)
        {
        }

        /// <summary>
        /// Uses the configured port and no log or cache file. The override is passed only to the
        /// synchronous job.
        /// </summary>
        public EmailUtility(string host, bool? enableMailKitOverride = null)
        : this(host, _port, null, null, enableMailKitOverride)
        {
        }

        /// <summary>
        /// Instantiates a new email-message using thei iven host and port.
        /// </summary>
        /// <param name="host">The host of the email server.</param>
        /// <param name="port">The port of the email server.</param>
        public EmailUtility(string host, int port)
        : this(host, port, null)
        {
        }

        /// <summary>
        /// Instantiates a new email-message using thei iven host and port.
        /// </summary>
        /// <param name="log">The output-log to use for logging info/error messages.</param>
        /// <param name="host">The host of the email server.</param>
        /// <param name="port">The port of the email server.</param>
        public EmailUtility(string host, int port, ILogger log)
        : this(host, port, log, null, null)
        {
        }
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// This instance lock guards _hasStarted, the counter reset in CanSendEmail, and the
        /// monitor registration.
        /// </summary>
        private object _lockEmail = new object();

        /// <summary>
        /// Instantiates a new email-message using thei iven host and port. If and log and cacheFilename is provided, only then will an EmailJobPool will be instantiated. Otherwise, only an EmailJob will get instantiated.
        /// </summary>
        /// <param name="log">The output-log to use for logging info/error messages.</param>
        /// <param name="host">The host of the email server.</param>
        /// <param name="port">The port of the email server.</param>
        /// <param name="cacheFileName">The file-name to use for persisting unsent email-messages.</param>
        /// <param name="enableMailKitOverride">If set, it overrides the Static default value.</param>
        public EmailUtility(string host, int port, ILogger log, string cacheFileName, bool? enableMailKitOverride = null)
        {
            // Both the pool and the single job are always built here, whatever log and
            // cacheFileName are. The pool is used only once Start has run. cacheFileName may be
            // null.
            _emailJobPool = new EmailJobPool(host, port, 1, cacheFileName) {
                Log = log,
                MonitorName = "logger-email",
                MonitorDescription = "Displays the logger-email stats for the given application."
            };
            // The pool and the job are wired to the same handlers, so the daily cap and the send
            // counters apply to whichever path Send takes.
            _emailJobPool.OnAfterSend += email_OnAfterSend;
            _emailJobPool.OnBeforeSend += email_OnBeforeSend;

            _emailJob = new EmailJob(host, port, enableMailKitOverride) { Log = log };
            _emailJob.OnAfterSend += email_OnAfterSend;
            _emailJob.OnBeforeSend += email_OnBeforeSend;

            // _lockEmail is per instance, so it serialises this check only against calls made on
            // the same object.
            lock (_lockEmail)
            {
                // The registration is keyed by the fixed name "logger-email". Only the first
                // instance to get here registers its pool, and later instances' pools are never
                // added.
                if (MonitorQuerySingleton.Instance[_emailJobPool.MonitorName] == null)
                {
                    MonitorQuerySingleton.Instance.Add(_emailJobPool);
                }
            }
        }
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Adds all config parameters.
        /// </summary>
        /// <param name="parameters">The list of valid config parameters for this application.</param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Every setter here writes a static field, so a value applies to all EmailUtility
            // instances in the process. The constructors that fall back on _host and _port read
            // them when they run, so parameters must be applied before such instances are created.
            parameters.Add(new BoolConfigParameter(ParameterEnableMailKit, ParameterEnableMailKitDescription, ParameterEnableMailKitDefault, delegate(bool x) { EnableMailKit = x; }));
            parameters.Add(new BoolConfigParameter(ParameterEnableSsl, "If set, this will enable the of SSL when sending email messages.", false, delegate(bool x) { _enableSsl = x; }));
            parameters.Add(new BoolConfigParameter(ParameterEnableSslSecondary, "If set, this will enable the of SSL when sending email messages.", false, delegate(bool x) { _enableSslSecondary = x; }));

            // Bcc and To accept multiple values from environment input only. Their values arrive
            // through OnSetValue, which joins them into one comma-separated string, rather than
            // through a setter delegate.
            var param = new ConfigParameter(ParameterBcc, ParameterBccDescription,
                ParameterBccDefault, ConfigParameter.ParameterType.MultipleString,
                ConfigParameter.InputTypes.Environment, ConfigParameter.ExtraConditions.IsEmail);
            param.OnSetValue += param_OnSetValueBcc;
            parameters.Add(param);

            parameters.Add(new IntConfigParameter(ParameterConsecutiveFailuresToSwitchHosts, ParameterConsecutiveFailuresToSwitchHostsDescription, ParameterConsecutiveFailuresToSwitchHostsLimits, delegate(int x) { _consecutiveFailuresToSwitchHosts = x; }));

            param = new ConfigParameter(ParameterFrom, ParameterFromDescription,
                ParameterFromDefault, ConfigParameter.InputTypes.All, ConfigParameter.ExtraConditions.IsEmail);
            param.OnSetValue += param_OnSetValueFrom;
            parameters.Add(param);

            parameters.Add(new StringConfigParameter(ParameterHost, ParameterHostDescription, ParameterHostDefault, ConfigParameter.InputTypes.All, delegate(string x) { _host = x; }));
            parameters.Add(new StringConfigParameter(ParameterHostSecondary, ParameterHostSecondaryDescription, null, ConfigParameter.InputTypes.All, delegate(string x) { _hostSecondary = x; }));

            parameters.Add(new IntConfigParameter(ParameterMaxCacheSize, ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits, delegate(int x) { _maxCacheSize = x; }));
            parameters.Add(new IntConfigParameter(ParameterMaxFailures, ParameterMaxFailuresDescription, ParameterMaxFailuresLimits, delegate(int x) { _maxFailures = x; }));
            parameters.Add(new IntConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits, delegate(int x) { _maxParallelJobs = x; }));
            parameters.Add(new IntConfigParameter(ParameterRoundRobinCount, ParameterRoundRobinCountDescription, ParameterRoundRobinCountLimits, delegate(int x) { _roundRobinCount = x; }));
            parameters.Add(new IntConfigParameter(ParameterMaxSecondaryTimeSec, ParameterMaxSecondaryTimeSecDescription, ParameterMaxSecondaryTimeSecLimits, delegate(int x) { _maxSecondaryTimeSec = x; }));
            parameters.Add(new IntConfigParameter(ParameterMinMessageAgeSecOldToRemove, ParameterMinMessageAgeSecOldToRemoveDescription, ParameterMinMessageAgeSecOldToRemoveLimits, delegate(int x) { _minMessageAgeSecOldToRemove = x; }));
            parameters.Add(new IntConfigParameter(ParameterMinSleepSecBetweenFailures, ParameterMinSleepSecBetweenFailuresDescription, ParameterMinSleepSecBetweenFailuresLimits, delegate(int x) { _minSleepSecBetweenFailures = x; }));

            parameters.Add(new StringConfigParameter(ParameterPassword, ParameterPasswordDescription, null, ConfigParameter.InputTypes.All, delegate(string x) { _password = x; }));
            parameters.Add(new StringConfigParameter(ParameterPasswordSecondary, ParameterPasswordSecondaryDescription, null, ConfigParameter.InputTypes.All, delegate (string x) { _passwordSecondary = x; }));

            parameters.Add(new IntConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits, ConfigParameter.InputTypes.All, delegate(int x) { _port = x; }));
            parameters.Add(new IntConfigParameter(ParameterPortSecondary, ParameterPortSecondaryDescription, ParameterPortLimits, ConfigParameter.InputTypes.All, delegate(int x) { _portSecondary = x; }));

            parameters.Add(new IntConfigParameter(ParameterSendCounterMax, ParameterSendCounterMaxDescription, ParameterSendCounterMaxLimits, delegate(int x) { _sendCounterMax = x; }));
            parameters.Add(new IntConfigParameter(ParameterTimeoutSec, ParameterTimeoutSecDescription, ParameterTimeoutSecLimits, delegate(int x) { _timeoutSec = x; }));

            param = new ConfigParameter(ParameterTo, ParameterToDescription,
                ParameterToDefault, ConfigParameter.ParameterType.MultipleString,
                ConfigParameter.InputTypes.Environment, ConfigParameter.ExtraConditions.IsEmail);
            param.OnSetValue += param_OnSetValueTo;
            parameters.Add(param);

            parameters.Add(new StringConfigParameter(ParameterUserName, ParameterUserNameDescription, null, ConfigParameter.InputTypes.All, delegate(string x) { _username = x; }));
            parameters.Add(new StringConfigParameter(ParameterUserNameSecondary, ParameterUserNameSecondaryDescription, null, ConfigParameter.InputTypes.All, delegate (string x) { _usernameSecondary = x; }));

            parameters.Add(new IntConfigParameter(ParameterPendingMessagesDelayFactor, ParameterPendingMessagesDelayFactorDescription, ParameterPendingMessagesDelayFactorLimits, delegate (int x) {
                PendingMessagesDelayFactorMSec = x; }));

            parameters.Add(new IntConfigParameter(ParameterPendingMessagesTimeoutSecs, ParameterPendingMessagesTimeoutSecsDescription, ParameterPendingMessagesTimeoutSecsLimits, delegate (int x) {
                PendingMessagesTimeoutSecs = x; }));
        }
        #endregion

        #region Data-Access
        #region Functions
        /// <summary>
        /// Retrieves the user-name.
        /// </summary>
        #region Get-UserName
        public static string GetUserName()
        {
            return _username;
        }
        #endregion

        #region Get-UserNameSecondary
        /// <summary>
        /// Retrieves the user-name-secondary.
        /// </summary>
        public static string GetUserNameSecondary()
        {
            return _usernameSecondary;
        }
        #endregion

        /// <summary>
        /// Retrieves the password.
        /// </summary>
        #region Get-Password
        public static string GetPassword()
        {
            return _password;
        }
        #endregion

        #region Get-PasswordSecondary
        /// <summary>
        /// Retrieves the password-secondary.
        /// </summary>
        public static string GetPasswordSecondary()
        {
            return _passwordSecondary;
        }
        #endregion
        #endregion

        #region Static
        /// <summary>
        /// Shared by the primary and secondary port parameters, so both start from the same
        /// default.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(25, 25, 65335);

        #region Parameter-Names
        private const string ParameterConsecutiveFailuresToSwitchHosts = "EmailConsecutiveFailuresToSwitchHosts";
        private const string ParameterConsecutiveFailuresToSwitchHostsDescription = "Specifies the min-#-of-consecutive failures to force failing over to use the secondary email-server (or to toggle back from the secondary to the primary), provided a secondary email-server has been configured.";
        private const string ParameterMaxSecondaryTimeSec = "EmailMaxSecondaryTimeSec";
        private const string ParameterMaxSecondaryTimeSecDescription = "Specifies the max-#-of-sec to use the secondary server, if activated via the 'EmailConsecutiveFailuresToSwitchHosts' setting.";
        private const string ParameterRoundRobinCount = "EmailRoundRobinCount";
        private const string ParameterRoundRobinCountDescription = "Specifies the #-of-consecutive jobs to send to a specific email-server, before toggling between the primary and secondary email-servers, provided a secondary email-server has been configured.\r\nIf set to zero, then no round-robin will occur.";
        private const string ParameterEnableMailKit = "EmailEnableMailKit";
        private const string ParameterEnableMailKitDescription = "If set, this will enable the newer (and more update) 'MailKit' usage over the old 'SmtpClient'.\r\nIf this value changes, it will only take effect at startup of the process.";
        private const bool ParameterEnableMailKitDefault = false;
        private const string ParameterEnableSsl = "EmailEnableSsl";
        private const string ParameterEnableSslDescription = "If set, this will enable the of SSL when sending email messages.";
        private const bool ParameterEnableSslDefault = false;
        private const string ParameterEnableSslSecondary = "EmailEnableSslSecondary";
        private const string ParameterEnableSslSecondaryDescription = "If set, this will enable the of SSL when sending email messages.";
        private const string ParameterFrom = "EmailFrom";
        private const string ParameterFromDescription = "Specifies the email-from address.";
        private const string ParameterHost = "EmailHost";
        private const string ParameterHostDescription = "Specifies the email host server.";
        private const string ParameterHostSecondary = "EmailHostSecondary";
        private const string ParameterHostSecondaryDescription = "Specifies the secondary email host server.";
        private const string ParameterMaxCacheSize = "EmailMaxCacheSize";
        private const string ParameterMaxCacheSizeDescription = "Speciies the max-#-of-messages to cache before having to remove the oldest messages in the cache.";
        private const string ParameterMaxFailures = "EmailMaxFailures";
        private const string ParameterMaxFailuresDescription = "Specifies the #-of-failures that any email-message can tolerate before getting dropped from the email-job-pool queue.";
        private const string ParameterMaxParallelJobs = "EmailMaxParallelJobs";
        private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-email jobs running in parallel.";
        private const string ParameterMinSleepSecBetweenFailures = "EmailMinSleepSecBetweenFailures";
        private const string ParameterMinSleepSecBetweenFailuresDescription = "Specifies the min-#-of-seconds to wait between failures for a particular email message.";
        private const string ParameterMinMessageAgeSecOldToRemove = "EmailMinMessageAgeSecOldToRemove";
        private const string ParameterMinMessageAgeSecOldToRemoveDescription = "Specifies the min-#-of-seconds old an email message can be, that hasn't successfully been sent, before it'll get removed from the cache.";
        private const string ParameterPort = "EmailPort";
        private const string ParameterPortDescription = "Specifies the email port.";
        private const string ParameterPortSecondary = "EmailPortSecondary";
        private const string ParameterPortSecondaryDescription = "Specifies the secondary email port.";
        private const string ParameterSendCounterMax = "EmailSendCounterMax";
        private const string ParameterSendCounterMaxDescription = "Specifies the max-#-of-emails to send per UTC date.  If set to zero, then the limit is unbounded.";
        private const string ParameterTimeoutSec = "EmailTimeoutSec";
        private const string ParameterTimeoutSecDescription = "Specifies the #-of-seconds before an email request times out.";
        private const string ParameterBcc = "EmailBcc";
        private const string ParameterBccDescription = "Specifies the email-bcc addresses.";
        private const string ParameterTo = "EmailTo";
        private const string ParameterToDescription = "Specifies the email-to addresses.";
        private const string ParameterUserName = "EmailUserName";
        private const string ParameterUserNameDescription = "Specifies the email-username.  If none is specified, then default network credentials are used.";
        private const string ParameterUserNameSecondary = "EmailUserNameSecondary";
        private const string ParameterUserNameSecondaryDescription = "Specifies the secondary email-username.  If none is specified, then default network credentials are used.";
        private const string ParameterPassword = "EmailPassword";
        private const string ParameterPasswordDescription = "Specifies the email-password.  If none is specified, then default network credentials are used.";
        private const string ParameterPasswordSecondary = "EmailPasswordSecondary";
        private const string ParameterPasswordSecondaryDescription = "Specifies the secondary email-password.  If none is specified, then default network credentials are used.";
        private const string ParameterPendingMessagesDelayFactor = "EmailPendingMessagesDelayFactor";
        private const string ParameterPendingMessagesDelayFactorDescription = "Specifies the number of milliseconds between matching Emails with message-keys can be sent.\r\nThe purpose is to ensure that recipients of Email notifications don't wind up getting messages out of order (such as 'Improved' before 'Warning', when the 'Warning' came first).";
        private const string ParameterPendingMessagesTimeoutSecs = "EmailPendingMessagesTimeoutSecs";
        private const string ParameterPendingMessagesTimeoutSecsDescription = "Specifies the number of seconds before a message that has started to be sent can assumed to be finished. This is a safety mechanism in case a message fails to report whether it finished sending the message.";
        #endregion

        // Static Data Access
        #region Static-Static-Data-Access
        /// <summary>
        /// The bcc email recipient to use by default.
        /// </summary>
        public static string Bcc {
            get { return _bcc; }
        }

        /// <summary>
        /// Specifies the min-#-of-consecutive failures to force failing over to use the secondary email-server (or to toggle back from the secondary to the primary), provided a secondary email-server has been configured.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterConsecutiveFailuresToSwitchHostsLimits = new ConfigParameterIntegerLimits(5, 1, 100);
        private static int _consecutiveFailuresToSwitchHosts = ParameterConsecutiveFailuresToSwitchHostsLimits.DefaultInt;
        public static int ConsecutiveFailuresToSwitchHosts {
            get { return _consecutiveFailuresToSwitchHosts; }
        }

        /// <summary>
        /// Whether to use SSL or not.
        /// </summary>
        private static bool _enableSsl = false;
        public static bool EnableSsl {
            get { return _enableSsl; }
        }

        /// <summary>
        /// Whether to use SSL secondary or not.
        /// </summary>
        private static bool _enableSslSecondary = false;
        public static bool EnableSslSecondary {
            get { return _enableSslSecondary; }
        }

        /// <summary>
        /// The default email-from email-address name.
        /// </summary>
        public const string ParameterFromDefault = "noreply@mail-service.example";
        private static string _from = ParameterFromDefault;
        public static string From {
            get { return _from; }
        }

        /// <summary>
        /// The default email-host name.
        /// </summary>
        public const string ParameterHostDefault = "smtp.mail-service.example";
        private static string _host = ParameterHostDefault;
        public static string Host {
            get { return _host; }
        }
        private static string _hostSecondary;
        public static string HostSecondary {
            get { return _hostSecondary; }
        }

        /// <summary>
        /// Specifies the max-#-of-messages to cache before having to remove the oldest messages in the cache.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(1000, 10, 100000);
        private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;
        public static int MaxCacheSize {
            get { return _maxCacheSize; }
        }

        /// <summary>
        /// Specifies the #-of-failures that any email-message can tolerate before getting dropped from the email-job-pool queue.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxFailuresLimits = new ConfigParameterIntegerLimits(10, 0, 255);
        private static int _maxFailures = ParameterMaxFailuresLimits.DefaultInt;
        public static int MaxFailures {
            get { return _maxFailures; }
        }

        /// <summary>
        /// Specifies the max-#-of-email jobs running in parallel.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);
        private static int _maxParallelJobs = ParameterMaxParallelJobsLimits.DefaultInt;
        public static int MaxParallelJobs {
            get { return _maxParallelJobs; }
        }

        /// <summary>
        /// Specifies the max-#-of-sec to use the secondary server, if activated via the 'EmailConsecutiveFailuresToSwitchHosts' setting.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxSecondaryTimeSecLimits = new ConfigParameterIntegerLimits(60 * 60, 5 * 60, (int)TimeSpan.FromDays(365).TotalSeconds);
        /// <summary>
        /// The numbers are 60 * 60 = 3600 seconds, 5 * 60 = 300 seconds, and 365 days = 31,536,000
        /// seconds.
        /// </summary>
        private static int _maxSecondaryTimeSec = ParameterMaxSecondaryTimeSecLimits.DefaultInt;
        public static int MaxSecondaryTimeSec {
            get { return _maxSecondaryTimeSec; }
        }

        /// <summary>
        /// Specifies the min-#-of-seconds old an email message can be, that hasn't successfully been sent, before it'll get removed from the cache.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinMessageAgeSecOldToRemoveLimits = new ConfigParameterIntegerLimits(60 * 60, 0, 86400);
        private static int _minMessageAgeSecOldToRemove = ParameterMinMessageAgeSecOldToRemoveLimits.DefaultInt;
        public static int MinMessageAgeSecOldToRemove {
            get { return _minMessageAgeSecOldToRemove; }
        }

        /// <summary>
        /// Specifies the min-#-of-seconds to wait between failures for a particular email message.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinSleepSecBetweenFailuresLimits = new ConfigParameterIntegerLimits(60, 60, 600);
        private static int _minSleepSecBetweenFailures = ParameterMinSleepSecBetweenFailuresLimits.DefaultInt;
        public static int MinSleepSecBetweenFailures {
            get { return _minSleepSecBetweenFailures; }
        }

        /// <summary>
        /// Retrieves the password.
        /// </summary>
        #region Get-Password
        private static string _password;
        public static string Password {
            get { return GetPassword(); }
        }
        #endregion

        #region Get-PasswordSecondary
        /// <summary>
        /// Retrieves the password-secondary.
        /// </summary>
        private static string _passwordSecondary;
        public static string PasswordSecondary {
            get { return GetPasswordSecondary(); }
        }
        #endregion

        /// <summary>
        /// Specifies the email port.
        /// </summary>
        private static int _port = ParameterPortLimits.DefaultInt;
        public static int Port {
            get { return _port; }
        }

        /// <summary>
        /// Specifies the secondary email port.
        /// </summary>
        private static int _portSecondary = ParameterPortLimits.DefaultInt;
        public static int PortSecondary {
            get { return _portSecondary; }
        }

        /// <summary>
        /// Specifies the #-of-consecutive jobs to send to a specific email-server, before toggling between the primary and secondary email-servers, provided a secondary email-server has been configured.
        /// If set to zero, then no round-robin will occur.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRoundRobinCountLimits = new ConfigParameterIntegerLimits(0, 0, 1000000000);
        private static int _roundRobinCount = ParameterRoundRobinCountLimits.DefaultInt;
        public static int RoundRobinCount {
            get { return _roundRobinCount; }
        }

        /// <summary>
        /// Specifies the max-#-of-emails to send per UTC date.  If set to zero, then the limit is unbounded.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterSendCounterMaxLimits = new ConfigParameterIntegerLimits(100, 0, 2147483647);
        private static int _sendCounterMax = ParameterSendCounterMaxLimits.DefaultInt;
        public static int SendCounterMax {
            get { return _sendCounterMax; }
        }

        /// <summary>
        /// Public method that can assigned for use in unit testing a bit more easier - in case the EmailUtility has to instantiated somewhere else from within the application being tested.
        /// </summary>
        public static Action<EmailEventArgs> SendEmailForTest { get; set; }

        /// <summary>
        /// Specifies the #-of-seconds before an email request times out.
        /// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterTimeoutSecLimits = new ConfigParameterIntegerLimits(10, 5, 30);
        private static int _timeoutSec = ParameterTimeoutSecLimits.DefaultInt;
        public static int TimeoutSec {
            get { return _timeoutSec; }
        }

        /// <summary>
        /// The email-to addresses to use by default.
        /// </summary>
        public static string To {
            get { return _to; }
        }

        /// <summary>
        /// Retrieves the user-name.
        /// </summary>
        private static string _username;
        public static string UserName {
            get { return GetUserName(); }
        }

        /// <summary>
        /// Retrieves the user-name-secondary.
        /// </summary>
        private static string _usernameSecondary;
        public static string UserNameSecondary {
            get { return GetUserNameSecondary(); }
        }

        /// <summary>
        /// Specifies the number of milliseconds between matching emails with message-keys can be sent.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesDelayFactorLimits = new ConfigParameterIntegerLimits(250, 15, 15000);
        /// <summary>
        /// Set only through the EmailPendingMessagesDelayFactor parameter.
        /// </summary>
        public static int PendingMessagesDelayFactorMSec { get; private set; } = ParameterPendingMessagesDelayFactorLimits.DefaultInt;

        /// <summary>
        /// Specifies the number of seconds before a message that has started to be sent can be assumed to be finished.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesTimeoutSecsLimits = new ConfigParameterIntegerLimits(60, 15, 300);
        /// <summary>
        /// Set only through the EmailPendingMessagesTimeoutSecs parameter.
        /// </summary>
        public static int PendingMessagesTimeoutSecs { get; private set; } = ParameterPendingMessagesTimeoutSecsLimits.DefaultInt;

        /// <summary>
        /// The default email-bcc and email-to email-addresses.
        /// </summary>
        public static readonly string[] ParameterBccDefault = null;
        public static readonly string[] ParameterToDefault = null;
        /// <summary>
        /// Both defaults are null, so _to and _bcc start out null until configuration sets them.
        /// </summary>
        private static string _bcc = ParameterBccDefault != null ? String.Join(",", ParameterBccDefault) : null;
        private static string _to = ParameterToDefault != null ? String.Join(",", ParameterToDefault) : null;
        /// <summary>
        /// Per EmailUtility instance. It stays at DateTime.MinValue until the first limit check on
        /// this instance.
        /// </summary>
        private DateTime _firstSendOfDateUtc;
        /// <summary>
        /// These characters are removed from anywhere in the address, not only from the ends as
        /// Trim would.
        /// </summary>
        private static readonly char[] AddressSpecialCharactersToTrim = { '\uFEFF', '\u200B', '\u180E', '\u202F', '\u205F' };
        /// <summary>
        /// Set only through the EmailEnableMailKit parameter. A per-instance override can be passed
        /// to the EmailUtility(host, enableMailKitOverride) constructor, which hands it to
        /// EmailJob.
        /// </summary>
        public static bool EnableMailKit { get; private set; } = ParameterEnableMailKitDefault;

        /// <summary>
        /// Tests whether the given address is a valid email address.
        /// </summary>
        /// <param name="address">The email address to test.</param>
        /// <returns><c>true</c> if an email is valid; otherwise <c>false</c>.</returns>
        public static bool IsValidAddress(string address)
        {
            try {
                MailAddress m = new MailAddress(address);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Sets safe email addresses from the addresses string.
        /// </summary>
        /// <param name="addresses">A valid list of address separated by commas or semi-colons.</param>
        /// <param name="mailAddresses">The <see cref="MailAddressCollection"/> to set with the safe addresses.</param>
        public static void SetSafeAddresses(string addresses, ref MailAddressCollection mailAddresses)
        {
            if (addresses == null) {
                throw new ArgumentNullException(nameof(addresses));
            }

            // The input is split on both ',' and ';'. A display name that contains either
            // character is therefore split into separate entries.
            SetSafeAddresses(addresses.Split(',', ';'), ref mailAddresses);
        }

        /// <summary>
        /// Sets safe email addresses from the addresses string.
        /// </summary>
        /// <param name="addresses">A valid list of address separated by commas or semi-colons.</param>
        /// <param name="mailAddresses">The <see cref="MailAddressCollection"/> to set with the safe addresses.</param>
        public static void SetSafeAddresses(string[] addresses, ref MailAddressCollection mailAddresses)
        {
            if (addresses == null) {
                throw new ArgumentNullException(nameof(addresses));
            }

            // When the caller passes null, a new collection is created and handed back through the
            // ref parameter. Otherwise the caller's collection is reused.
            if (mailAddresses != null) {
                mailAddresses.Clear();
            }
            else {
                mailAddresses = new MailAddressCollection();
            }

            SetSafeAddresses(addresses, mailAddresses);
        }

        /// <inheritdoc cref="SetSafeAddresses(string[],ref MailAddressCollection)" />
        public static void SetSafeAddresses(string[] addresses, MailAddressCollection mailAddresses)
        {
            string safeAddress = null;
            // A null collection makes this overload do nothing, whereas the string overloads throw
            // ArgumentNullException.
            if (mailAddresses == null) {
                return;
            }

            mailAddresses.Clear();
            int size = addresses.Length;
            for (int i = 0; i < size; i++) {
                safeAddress = SanitizeAddress(addresses[i]);
                if (IsValidAddress(safeAddress)) {
                    mailAddresses.Add(safeAddress);
                }
            }
        }

        /// <summary>
        /// Sets safe email addresses from the addresses string.
        /// </summary>
        /// <param name="addressesString">A valid list of address separated by commas or semi-colons.</param>
        /// <param name="mailAddresses">The <see cref="MailAddressCollection"/> to set with the safe addresses.</param>
        public static void SetSafeAddresses(string addressesString, MailAddressCollection mailAddresses)
        {
            string safeAddress = null;
            if (mailAddresses == null) {
                throw new ArgumentNullException(nameof(mailAddresses));
            }

            // A null string yields no entries, so the collection is just cleared.
            string[] addresses = addressesString?.Split(',', ';');
            int size = addresses != null ? addresses.Length : 0;
            mailAddresses.Clear();
            for (int i = 0; i < size; i++) {
                safeAddress = SanitizeAddress(addresses[i]);
                if (IsValidAddress(safeAddress)) {
                    mailAddresses.Add(safeAddress);
                }
            }
        }

        /// <inheritdoc cref="SetSafeAddresses(string[],MailAddressCollection)" />
        public static void SetSafeAddresses(string addressesString, InternetAddressList mailAddresses)
        {
            string safeAddress = null;
            if (mailAddresses == null) {
                throw new ArgumentNullException(nameof(mailAddresses));
            }

            string[] addresses = addressesString?.Split(',', ';');
            int size = addresses != null ? addresses.Length : 0;
            mailAddresses.Clear();
            for (int i = 0; i < size; i++) {
                safeAddress = SanitizeAddress(addresses[i]);
                if (IsValidAddress(safeAddress)) {
                    // The sanitized address is used as both display name and address. Invalid
                    // entries are dropped silently, so the list may end up empty.
                    mailAddresses.Add(new MailboxAddress(safeAddress, safeAddress));
                }
            }
        }

        public static string SanitizeAddress(string addr)
        {
            // Null or whitespace is returned unchanged. IsValidAddress then rejects it, so blank
            // entries, such as the one after a trailing comma, are dropped.
            if (string.IsNullOrWhiteSpace(addr)) {
                return addr;
            }

            addr = addr.Trim();

            bool addrWasChanged = false;

            // The Contains scan avoids the Split/Concat allocation for the usual address that
            // holds none of these characters.
            foreach (char c in AddressSpecialCharactersToTrim) {
                if (addr.Contains(c)) {
                    addrWasChanged = true;
                    break;
                }
            }

            if (addrWasChanged) {
                addr = String.Concat(addr.Split(AddressSpecialCharactersToTrim));
            }

            // The whole address is lowercased, the local part included, so the same mailbox
            // written in different case gives the same string.
            return addr.ToLowerInvariant();
        }

        /// <summary>
        /// Retrieves all the valid email-addresses from the given email-address string.
        /// </summary>
        /// <param name="addressesString">The email-addresses string to scan for email-address.</param>
        /// <returns>Retrieves the safe email-addresses from the given email-address string.</returns>
        public static string GetSafeAddresses(string addressesString)
        {
            StringBuilder buf = new StringBuilder();
            string safeAddress = null;
            string[] addresses = addressesString?.Split(',', ';');
            int size = addresses != null ? addresses.Length : 0;
            for (int i = 0; i < size; i++) {
                safeAddress = SanitizeAddress(addresses[i]);
                if (IsValidAddress(safeAddress)) {
                    // The separator goes only between accepted entries, so there is no leading or
                    // trailing ", ".
                    if (0 < buf.Length) {
                        buf.Append(", ");
                    }

                    buf.Append(safeAddress);
                }
            }

            return buf.ToString();
        }

        /// <summary>
        /// Counts the total number of recipients that are stored within the given MailMessage.
        /// </summary>
        /// <param name="msg">The message to count the recipients of.</param>
        /// <returns>The total number of recipients that are stored within the given MailMessage.</returns>
        public static int CountRecipients(MailMessage msg) => msg.To.Count + msg.CC.Count + msg.Bcc.Count;

        /// <inheritdoc cref="CountRecipients(MailMessage)" />
        public static int CountRecipients(MimeMessage msg) => msg.To.Count + msg.Cc.Count + msg.Bcc.Count;
        #endregion

        #region Events
        /// <summary>
        /// The bcc address string has been set, so make sure it gets put in the internal string-format that we use.
        /// </summary>
        private static void param_OnSetValueBcc(object sender, EventArgs e)
        {
            string[] values = ((ConfigParameter)sender).ValueStringArray;
            // A null or empty list keeps the previous value, so a value that was once set is not
            // cleared through this parameter.
            if ((values != null) && (0 < values.Length)) {
                _bcc = String.Join(",", values);
            }
        }

        /// <summary>
        /// The to address string has been set, so make sure it gets put in the internal string-format that we use.
        /// </summary>
        private static void param_OnSetValueTo(object sender, EventArgs e)
        {
            string[] values = ((ConfigParameter)sender).ValueStringArray;
            if ((values != null) && (0 < values.Length)) {
                _to = String.Join(",", values);
            }
        }

        /// <summary>
        /// The from address string has been set, so set it locally.
        /// </summary>
        private static void param_OnSetValueFrom(object sender, EventArgs e)
        {
            string val = ((ConfigParameter)sender).ValueString;
            // A null value keeps the previous sender, which starts as ParameterFromDefault.
            if (val != null) {
                // we only allow a single value for from
                _from = val;
            }
        }
        #endregion
        #endregion
        #endregion

        #region Instance-Data-Access
        /// <summary>
        /// The asynchronous email-job-pool.
        /// </summary>
        public EmailJobPool AsynchronousJobPool {
            get { return _emailJobPool; }
        }

        /// <summary>
        /// Whether the email service has been started.
        /// </summary>
        public bool HasStarted {
            get {
                lock (_lockEmail) {
                    // Read under the lock so the flag agrees with Start and Stop, which change it
                    // under the same lock.
                    return _hasStarted;
                }
            }
        }

        /// <summary>
        /// The number of emails sent.
        /// </summary>
        public long SendCounter {
            // Interlocked.Add with zero returns the current value as one atomic 64-bit read, which
            // a plain read of a long does not guarantee on 32-bit runtimes.
            get { return Interlocked.Add(ref _sendCounter, 0); }
        }

        /// <summary>
        /// The number of emails sent successfully.
        /// </summary>
        public long SendCounterSuccess {
            get { return Interlocked.Add(ref _sendCounterSuccess, 0); }
        }

        /// <summary>
        /// The synchronous email job.
        /// </summary>
        public EmailJob SynchronousJob {
            get { return _emailJob; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Disposable interface pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Other-Functions
        /// <summary>
        /// Starts the email service.
        /// </summary>
        public void Start()
        {
            lock (_lockEmail) {
                // Start is idempotent. After Stop clears the flag, a later Start starts the pool
                // again.
                if (!_hasStarted) {
                    _hasStarted = true;
                    _emailJobPool.Start(null);
                }
            }
        }

        /// <summary>
        /// Resumes the email service.
        /// </summary>
        public void Resume()
        {
            lock (_lockEmail) {
                // Resume is ignored until Start has run.
                if (_hasStarted) {
                    _emailJobPool.Resume();
                }
            }
        }

        /// <summary>
        /// Pauses the service.
        /// </summary>
        public void Pause()
        {
            lock (_lockEmail) {
                // Pause is ignored until Start has run.
                if (_hasStarted) {
                    _emailJobPool.Pause();
                }
            }
        }
        
        /// <summary>
        /// Stops the email service.
        /// </summary>
        public void Stop()
        {
            Stop(0);
        }

        /// <summary>
        /// Stops the email service.
        /// </summary>
        public void Stop(int timeoutMSec)
        {
            lock (_lockEmail) {
                if (_hasStarted) {
                    // Clearing the flag first sends later Send calls that see the pool stopped
                    // down the synchronous path.
                    _hasStarted = false;
                    _emailJobPool.Stop(timeoutMSec);
                }
            }
        }

        public bool Send(string subject, string body)
        {
            // Uses the configured To and Bcc. If neither has been configured, every recipient is
            // empty and this returns false without sending.
            return Send(_from, _to, null, _bcc, subject, body, false, null);
        }

        public bool Send(string to, string subject, string body)
        {
            // Only the configured From is applied here; the configured Bcc is not added.
            return Send(_from, to, null, null, subject, body, false, null);
        }
        
        public bool Send(string from, string to, string subject, string body)
        {
            return Send(from, to, null, null, subject, body, false, null);
        }

        public bool Send(string from, string to, string subject, string body, bool isBodyHtml)
        {
            return Send(from, to, null, null, subject, body, isBodyHtml, null);
        }

        public bool Send(string from, string to, string subject, string body, string bodyHtml)
        {
            return Send(from, to, null, null, subject, body, false, bodyHtml);
        }

        public bool Send(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml)
        {
            return Send(from, to, cc, bcc, subject, body, isBodyHtml, null);
        }

        /// <summary>
        /// Sends an email using the information that was setup with all the parameters and the static methods.
        /// </summary>
        public bool Send(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml, string bodyHtml)
        {
            bool enqueued = false;
            // With no To, CC or Bcc at all, no message is built and false is returned.
            if (!String.IsNullOrEmpty(to) || !String.IsNullOrEmpty(cc) || !String.IsNullOrEmpty(bcc)) {
                EmailMessage msg = new EmailMessage(from, to, cc, bcc, subject, body, isBodyHtml, bodyHtml);
                enqueued = Send(msg);
            }
            return enqueued;
        }

        /// <summary>
        /// Sends an email using the information that was setup with all the parameters and the static methods.
        /// </summary>
        public bool Send(EmailMessage msg)
        {
            // Null is rejected before the pool or job is touched.
            if (msg == null) {
                throw new ArgumentNullException(nameof(msg));
            }

            bool enqueued = true;
            // While the pool runs, the message is only queued and true is returned at once. The
            // delivery result arrives later through OnAfterSend. Before Start, or after Stop, the
            // synchronous job sends inline and its own result is returned.
            if (_emailJobPool.IsRunning) {
                _emailJobPool.Send(msg);
            }
            else {
                enqueued = _emailJob.Send(msg);
            }

            return enqueued;
        }

        /// <summary>
        /// Disposable interface pattern.
        /// </summary>
        /// <param name="disposing">True to actually dispose of elements.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are no-ops. The pool is disposed before the job, whether or not Start
            // was ever called.
            if (!_isDisposed) {
                if (disposing) {
                    // free managed resources
                    _emailJobPool.Dispose();
                    _emailJob.Dispose();
                }

                _isDisposed = true;
            }
        }
        #endregion

        #region Events
        private void email_OnAfterSend(object sender, EmailEventArgs e)
        {
            IncrementSendCounter(e.Success);
            TimeIntervalMetricJob instance = TimeIntervalMetricJob.Instance;
            // The metric name matches MonitorName. 2 marks a send through the secondary server and
            // 1 the primary. A missing metric job just skips the metric.
            instance?.AddMetric("logger-email", DateTime.UtcNow, e.UseSecondary ? 2 : 1, e.Success, 0);
        }

        private void email_OnBeforeSend(object sender, EmailEventArgs e)
        {
            // Cancelling the send when the daily cap is reached applies to both the pooled and the
            // synchronous path, since both raise this event.
            e.Cancel = !CanSendEmail();
        }
        #endregion

        #region Local-Functions
        /// <summary>
        /// Retrieves whether we are allowed to send an email or not based upon the maximum-number of emails a day.
        /// </summary>
        #region CanSendEmail
        private bool CanSendEmail()
        {
            // The daily cap is checked before each send through OnBeforeSend, while the counters
            // move only in OnAfterSend, so the cap counts attempts, failed ones included. A
            // maximum of zero skips the lock and allows every send. For example, with a maximum of
            // 100, the 101st check on one UTC date is cancelled. The first check on a later date,
            // with the counter still at the cap, zeroes both counters and is allowed. The counters
            // are not zeroed at midnight: a reset happens only when the cap is reached and the
            // recorded date is earlier than today.
            bool canSend = (_sendCounterMax == 0);

            if (!canSend) {
                lock (_lockEmail) {
                    long ctr = SendCounter;
                    DateTime utc = DateTime.UtcNow.Date;

                    // A zero counter means nothing has been counted since construction or the last
                    // reset, so today's UTC date is recorded as the start of the counting period.
                    if (ctr == 0) {
                        _firstSendOfDateUtc = utc;
                        canSend = true;
                    }
                    else {
                        canSend = (ctr < _sendCounterMax);
                        // This compares against this instance's _firstSendOfDateUtc, and the
                        // counters being reset also belong to this instance only.
                        if (!canSend && _firstSendOfDateUtc < utc) {
                            _firstSendOfDateUtc = utc;
                            Interlocked.Exchange(ref _sendCounter, 0);
                            Interlocked.Exchange(ref _sendCounterSuccess, 0);
                            canSend = true;
                        }
                    }
                }
            }

            return canSend;
        }
        #endregion

        #region Increment-SendCounter
        private void IncrementSendCounter(bool success)
        {
            // The lock is taken as well as Interlocked so that an increment cannot interleave with
            // the check-and-reset in CanSendEmail, which holds the same lock.
            lock (_lockEmail) {
                Interlocked.Increment(ref _sendCounter);
                if (success) {
                    Interlocked.Increment(ref _sendCounterSuccess);
                }
            }
        }
        #endregion
        #endregion

        #region Protected-Data-Members
        /// <summary>
        /// Is the object disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Has the email service been started.
        /// </summary>
        private bool _hasStarted = false;

        /// <summary>
        /// The asynchronous email-job-pool to use for all asynchronous write-able jobs.
        /// </summary>
        private EmailJobPool _emailJobPool;

        /// <summary>
        /// The email job to use if not using an asynchronous email-job-pool.
        /// </summary>
        private EmailJob _emailJob;

        /// <summary>
        /// Per-instance counts of attempts reported through OnAfterSend. Only CanSendEmail resets
        /// them, and only when the daily cap is hit on a later UTC date.
        /// </summary>
        private long _sendCounter = 0;
        private long _sendCounterSuccess = 0;
        #endregion
    }
    #endregion
}
#pragma warning restore 1591   // restore warnings missing comments
