using System;
using System.Linq;
using System.Net.Mime;
using System.Text;
using System.Threading;
using System.Net.Mail;
using MimeKit;
using System.Net.Security;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Net
{
    /// <summary>
    /// Extends the email message caching and
    /// asynchronous email distribution.
    /// </summary>
    public class EmailUtility : IDisposable
    {
        /// <summary>
        /// Specifies whether or not to enable the use of the "MailKit" library, instead of "SmtpClient"
        /// if there are any discrepancies from using "SmtpClient" over "MailKit".
        /// </summary>
        public static bool EnableMailKit { get; private set; }= false;

        /// <summary>
        /// The default "from" email address.
        /// </summary>
        public const string ParameterFromDefault = "noreply@notifications.example";

        /// <summary>
        /// The default email host.
        /// </summary>
        public const string ParameterHostDefault = "mail.notifications.example";

        /// <summary>
        /// The default Bcc recipients.
        /// 
        /// Note that setting the Bcc without setting it as part of a IConfigParameter instance
        /// won't result in the association to get updated when '_bcc' gets updated via
        /// 'param_OnSetValueBcc'.
        /// </summary>
        public static readonly string[] ParameterBccDefault = null;

        /// <summary>
        /// The default To recipients.
        /// 
        /// Note that setting the To without setting it as part of a IConfigParameter instance
        /// won't result in the association to get updated when '_to' gets updated via
        /// 'param_OnSetValueTo'.
        /// </summary>
        public static readonly string[] ParameterToDefault = null;

        /// <summary>
        /// The parameter name for the consecutive failures to switch hosts parameter.
        /// Note it's only used if a secondary email-server is present.
        /// </summary>
        private const string ParameterConsecutiveFailuresToSwitchHosts = "EmailConsecutiveFailuresToSwitchHosts";

        /// <summary>
        /// See <see cref="ParameterConsecutiveFailuresToSwitchHosts"/>.
        /// </summary>
        private const string ParameterConsecutiveFailuresToSwitchHostsDescription = "Specifies the min-#-of-consecutive failures to force failing over to use the secondary email-server (or to toggle back from the secondary to the primary), provided a secondary email-server has been configured.";

        /// <summary>
        /// The parameter name for the max-time-in-sec to use the secondary server.
        /// Note it's only used if a secondary email-server is present.
        /// </summary>
        private const string ParameterMaxSecondaryTimeSec = "EmailMaxSecondaryTimeSec";

        /// <summary>
        /// See <see cref="ParameterMaxSecondaryTimeSec"/>.
        /// </summary>
        private const string ParameterMaxSecondaryTimeSecDescription = "Specifies the max-#-of-sec to use the secondary server, if activated via the '" + ParameterConsecutiveFailuresToSwitchHosts + "' setting.";

        /// <summary>
        /// The name of the configuration parameter for the round-robin-count.
        /// </summary>
        private const string ParameterRoundRobinCount = "EmailRoundRobinCount";

        /// <summary>
        /// See <see cref="ParameterRoundRobinCount"/>.
        /// </summary>
        private const string ParameterRoundRobinCountDescription = "Specifies the #-of-consecutive jobs to send to a specific email-server, before toggling between the primary and secondary email-servers, provided a secondary email-server has been configured.\r\nIf set to zero, then no round-robin will occur.";

        /// <summary>
        /// The parameter name for the enable-mail-kit parameter.
        /// </summary>
        private const string ParameterEnableMailKit = "EmailEnableMailKit";

        /// <summary>
        /// See <see cref="ParameterEnableMailKit"/>.
        /// </summary>
        private const string ParameterEnableMailKitDescription = "If set, this will enable the newer (and more update) 'MailKit' usage over the old 'SmtpClient'.\r\nIf this value changes, it will only take effect at startup of the process.";

        /// <summary>
        /// The default value for the enable-mail-kit parameter.
        /// </summary>
        private const bool ParameterEnableMailKitDefault = false;

        /// <summary>
        /// The name of the configuration parameter for enable SSL.
        /// </summary>
        private const string ParameterEnableSsl = "EmailEnableSsl";

        /// <summary>
        /// See <see cref="ParameterEnableSsl"/>.
        /// </summary>
        private const string ParameterEnableSslDescription = "If set, this will enable the of SSL when sending email messages.";

        /// <summary>
        /// The default value for the enable SSL parameter.
        /// </summary>
        private const bool ParameterEnableSslDefault = false;

        /// <summary>
        /// The name of the configuration parameter for enable SSL.
        /// </summary>
        private const string ParameterEnableSslSecondary = "EmailEnableSslSecondary";

        /// <summary>
        /// See <see cref="ParameterEnableSslSecondary"/>.
        /// </summary>
        private const string ParameterEnableSslSecondaryDescription = "If set, this will enable the of SSL when sending email messages.";

        /// <summary>
        /// The name of the configuration parameter for the "from" email address.
        /// </summary>
        private const string ParameterFrom = "EmailFrom";

        /// <summary>
        /// See <see cref="ParameterFrom"/>.
        /// </summary>
        private const string ParameterFromDescription = "Specifies the email-from address.";

        /// <summary>
        /// The name of the configuration parameter for the email host.
        /// </summary>
        private const string ParameterHost = "EmailHost";

        /// <summary>
        /// See <see cref="ParameterHost"/>.
        /// </summary>
        private const string ParameterHostDescription = "Specifies the email host server.";

        /// <summary>
        /// The name of the configuration parameter for the email host.
        /// </summary>
        private const string ParameterHostSecondary = "EmailHostSecondary";

        /// <summary>
        /// See <see cref="ParameterHostSecondary"/>.
        /// </summary>
        private const string ParameterHostSecondaryDescription = "Specifies the secondary email host server.";

        /// <summary>
        /// The name of the configuration parameter for max cache size.
        /// </summary>
        private const string ParameterMaxCacheSize = "EmailMaxCacheSize";

        /// <summary>
        /// See <see cref="ParameterMaxCacheSize"/>.
        /// </summary>
        private const string ParameterMaxCacheSizeDescription = "Speciies the max-#-of-messages to cache before having to remove the oldest messages in the cache.";

        /// <summary>
        /// The name of the configurable parameter for the max-#-of-failures.
        /// </summary>
        private const string ParameterMaxFailures = "EmailMaxFailures";

        /// <summary>
        /// See <see cref="ParameterMaxFailures"/>.
        /// </summary>
        private const string ParameterMaxFailuresDescription = "Specifies the #-of-failures that any email-message can tolerate before getting dropped from the email-job-pool queue.";

        /// <summary>
        /// The name of the configurable parameter for the max-#-of-parallel-jobs.
        /// </summary>
        private const string ParameterMaxParallelJobs = "EmailMaxParallelJobs";

        /// <summary>
        /// See <see cref="ParameterMaxParallelJobs"/>.
        /// </summary>
        private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-email jobs running in parallel.";

        /// <summary>
        /// The name of the configurable parameter for the min-#-of-sec-between-failures parameter.
        /// </summary>
        private const string ParameterMinSleepSecBetweenFailures = "EmailMinSleepSecBetweenFailures";

        /// <summary>
        /// See <see cref="ParameterMinSleepSecBetweenFailures"/>.
        /// </summary>
        private const string ParameterMinSleepSecBetweenFailuresDescription = "Specifies the min-#-of-seconds to wait between failures for a particular email message.";

        /// <summary>
        /// The name of the configurable parameter for the min-#-of-sec-before-deleting-an-email parameter.
        /// </summary>
        private const string ParameterMinMessageAgeSecOldToRemove = "EmailMinMessageAgeSecOldToRemove";

        /// <summary>
        /// See <see cref="ParameterMinMessageAgeSecOldToRemove"/>.
        /// </summary>
        private const string ParameterMinMessageAgeSecOldToRemoveDescription = "Specifies the min-#-of-seconds old an email message can be, that hasn't successfully been sent, before it'll get removed from the cache.";

        /// <summary>
        /// The name of the configuration parameter for the email port.
        /// </summary>
        private const string ParameterPort = "EmailPort";

        /// <summary>
        /// See <see cref="ParameterPort"/>.
        /// </summary>
        private const string ParameterPortDescription = "Specifies the email port.";

        /// <summary>
        /// The name of the configuration parameter for the email port.
        /// </summary>
        private const string ParameterPortSecondary = "EmailPortSecondary";

        /// <summary>
        /// See <see cref="ParameterPortSecondary"/>.
        /// </summary>
        private const string ParameterPortSecondaryDescription = "Specifies the secondary email port.";

        /// <summary>
        /// The name of the configuration parameter for the email-send-counter-max.
        /// </summary>
        private const string ParameterSendCounterMax = "EmailSendCounterMax";

        /// <summary>
        /// See <see cref="ParameterSendCounterMax"/>.
        /// </summary>
        private const string ParameterSendCounterMaxDescription = "Specifies the max-#-of-emails to send per UTC date.  If set to zero, then the limit is unbounded.";

        /// <summary>
        /// Maximum time to wait for a connection before timing-out.
        /// By default this is 10 seconds.
        /// </summary>
        private const string ParameterTimeoutSec = "EmailTimeoutSec";

        /// <summary>
        /// See <see cref="ParameterTimeoutSec"/>.
        /// </summary>
        private const string ParameterTimeoutSecDescription = "Specifies the #-of-seconds before an email request times out.";

        /// <summary>
        /// The name of the configuration parameter for the Bcc addresses.
        /// </summary>
        private const string ParameterBcc = "EmailBcc";

        /// <summary>
        /// See <see cref="ParameterBcc"/>.
        /// </summary>
        private const string ParameterBccDescription = "Specifies the email-bcc addresses.";

        /// <summary>
        /// The name of the configuration parameter for the To addresses.
        /// </summary>
        private const string ParameterTo = "EmailTo";

        /// <summary>
        /// See <see cref="ParameterTo"/>.
        /// </summary>
        private const string ParameterToDescription = "Specifies the email-to addresses.";

        /// <summary>
        /// The name of the configuration parameter for the email username.
        /// </summary>
        private const string ParameterUserName = "EmailUserName";

        /// <summary>
        /// See <see cref="ParameterUserName"/>.
        /// </summary>
        private const string ParameterUserNameDescription = "Specifies the email-username.  If none is specified, then default network credentials are used.";

        /// <summary>
        /// The name of the configuration parameter for the secondary email username.
        /// </summary>
        private const string ParameterUserNameSecondary = "EmailUserNameSecondary";

        /// <summary>
        /// See <see cref="ParameterUserNameSecondary"/>.
        /// </summary>
        private const string ParameterUserNameSecondaryDescription = "Specifies the secondary email-username.  If none is specified, then default network credentials are used.";

        /// <summary>
        /// The name of the configuration parameter for the email password.
        /// </summary>
        private const string ParameterPassword = "EmailPassword";

        /// <summary>
        /// See <see cref="ParameterPassword"/>.
        /// </summary>
        private const string ParameterPasswordDescription = "Specifies the email-password.  If none is specified, then default network credentials are used.";

        /// <summary>
        /// The name of the configuration parameter for the secondary email password.
        /// </summary>
        private const string ParameterPasswordSecondary = "EmailPasswordSecondary";

        /// <summary>
        /// See <see cref="ParameterPasswordSecondary"/>.
        /// </summary>
        private const string ParameterPasswordSecondaryDescription = "Specifies the secondary email-password.  If none is specified, then default network credentials are used.";

        /// <summary>
        /// This is public and shared by the primary and secondary port settings, so the same range
        /// applies to both.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(25, 25, 65335);

        private static readonly ConfigParameterIntegerLimits ParameterConsecutiveFailuresToSwitchHostsLimits = new ConfigParameterIntegerLimits(5, 1, 100);
        private static readonly ConfigParameterIntegerLimits ParameterMaxSecondaryTimeSecLimits = new ConfigParameterIntegerLimits(3600, 300, 31536000);
        private static readonly ConfigParameterIntegerLimits ParameterRoundRobinCountLimits = new ConfigParameterIntegerLimits(0, 0, 1000000000);
        private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(1000, 10, 100000);
        private static readonly ConfigParameterIntegerLimits ParameterMaxFailuresLimits = new ConfigParameterIntegerLimits(10, 0, 255);
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);
        private static readonly ConfigParameterIntegerLimits ParameterMinSleepSecBetweenFailuresLimits = new ConfigParameterIntegerLimits(60, 60, 600);
        private static readonly ConfigParameterIntegerLimits ParameterMinMessageAgeSecOldToRemoveLimits = new ConfigParameterIntegerLimits(3600, 0, 86400);
        private static readonly ConfigParameterIntegerLimits ParameterSendCounterMaxLimits = new ConfigParameterIntegerLimits(100, 0, Int32.MaxValue);
        internal static readonly ConfigParameterIntegerLimits ParameterTimeoutSecLimits = new ConfigParameterIntegerLimits(10, 5, 30);
        private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesDelayFactorLimits = new ConfigParameterIntegerLimits(250, 15, 15000);
        private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesTimeoutSecsLimits = new ConfigParameterIntegerLimits(60, 15, 300);

        /// <summary>
        /// Each setting starts at its limits' DefaultInt, so the getters return a usable value
        /// before the callbacks registered in AddParameters run.
        /// </summary>
        private static int _consecutiveFailuresToSwitchHosts = ParameterConsecutiveFailuresToSwitchHostsLimits.DefaultInt;
        private static int _maxSecondaryTimeSec = ParameterMaxSecondaryTimeSecLimits.DefaultInt;
        private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;
        private static int _maxFailures = ParameterMaxFailuresLimits.DefaultInt;
        private static int _maxParallelJobs = ParameterMaxParallelJobsLimits.DefaultInt;
        private static int _minMessageAgeSecOldToRemove = ParameterMinMessageAgeSecOldToRemoveLimits.DefaultInt;
        private static int _minSleepSecBetweenFailures = ParameterMinSleepSecBetweenFailuresLimits.DefaultInt;
        private static int _port = ParameterPortLimits.DefaultInt;
        private static int _portSecondary = ParameterPortLimits.DefaultInt;
        private static int _roundRobinCount = ParameterRoundRobinCountLimits.DefaultInt;
        private static int _sendCounterMax = ParameterSendCounterMaxLimits.DefaultInt;
        private static int _timeoutSec = ParameterTimeoutSecLimits.DefaultInt;

        /// <summary>
        /// This is null while ParameterBccDefault is null. A non-null default would be stored as
        /// one ','-joined string, the form that Send(subject, body) passes on.
        /// </summary>
        private static string _bcc = ParameterBccDefault != null ? String.Join(",", ParameterBccDefault) : null;

        private static string _from = ParameterFromDefault;
        private static string _host = ParameterHostDefault;

        private static string _to = ParameterToDefault != null ? String.Join(",", ParameterToDefault) : null;

        private static bool _enableSsl;
        private static bool _enableSslSecondary;
        /// <summary>
        /// This belongs to each instance, like the counters it gates. Each instance's
        /// CanSendEmail stamps and compares its own date.
        /// </summary>
        private DateTime _firstSendOfDateUtc;
        private static string _hostSecondary;
        private static string _password;
        private static string _passwordSecondary;
        private static string _username;
        private static string _usernameSecondary;

        private bool _isDisposed;
        private bool _hasStarted;
        private EmailJobPool _emailJobPool;
        private EmailJob _emailJob;

        public static Action<EmailEventArgs> SendEmailForTest { get; set; }

        /// <summary>
        /// Returns the setting of the comma-seperated list of email addresses for us to use as the Bcc recipients.
        /// Is only available after global configs have loaded.
        /// </summary>
        /// <returns></returns>
        public static string Bcc { get { return _bcc; } }

        /// <summary>
        /// Returns the setting of the consecutive failures to switch hosts.
        /// Is only available after global configs have loaded.
        /// </summary>
        /// <returns></returns>
        public static int ConsecutiveFailuresToSwitchHosts { get { return _consecutiveFailuresToSwitchHosts; } }

        /// <summary>
        /// Returns the setting enabling/disabling SSL support.
        /// Is only available after global configs have loaded.
        /// </summary>
        public static bool EnableSsl { get { return _enableSsl; } }

        /// <summary>
        /// Returns the setting enabling/disabling SSL support.
        /// Is only available after global configs have loaded.
        /// </summary>
        public static bool EnableSslSecondary { get { return _enableSslSecondary; } }

        /// <summary>
        /// Returns the setting of the email address that will appear on any email generated.
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string From { get { return _from; } }

        /// <summary>
        /// Returns the setting of the email host.
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string Host { get { return _host; } }

        /// <summary>
        /// Returns the setting of the secondary email host.
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string HostSecondary { get { return _hostSecondary; } }

        /// <summary>
        /// Returns the setting of the max-#-of-email-msgs we hang onto in-memory instead of dropping specific email-msgs.
        /// </summary>
        public static int MaxCacheSize { get { return _maxCacheSize; } }

        /// <summary>
        /// Returns the setting of the max-#-of-failures any email-msg can tolerate before getting dropped.
        /// </summary>
        public static int MaxFailures { get { return _maxFailures; } }

        /// <summary>
        /// Returns the setting of the max-#-of-parallel-jobs.
        /// </summary>
        public static int MaxParallelJobs { get { return _maxParallelJobs; } }

        /// <summary>
        /// The max-time-in-sec to stay with a secondary server without toggling back to the primary.
        /// </summary>
        public static int MaxSecondaryTimeSec { get { return _maxSecondaryTimeSec; } }

        /// <summary>
        /// This is the number of seconds an unsent message may stay cached before it is removed.
        /// Its range and default are in ParameterMinMessageAgeSecOldToRemoveLimits.
        /// </summary>
        public static int MinMessageAgeSecOldToRemove { get { return _minMessageAgeSecOldToRemove; } }

        /// <summary>
        /// Returns the setting of the min-#-of-seconds-between-failures.
        /// </summary>
        public static int MinSleepSecBetweenFailures { get { return _minSleepSecBetweenFailures; } }

        /// <summary>
        /// Returns the setting of the password.  If none is specified,
        /// then default network credentials are used.
        /// 
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string Password { get { return _password; } }

        /// <summary>
        /// Returns the setting of the secondary password.  If none is specified,
        /// then default network credentials are used.
        /// 
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string PasswordSecondary { get { return _passwordSecondary; } }

        /// <summary>
        /// Returns the setting of the email port.  Is only available after
        /// configs have loaded.
        /// </summary>
        public static int Port { get { return _port; } }

        /// <summary>
        /// Returns the setting of the secondary email port.  Is only available after
        /// configs have loaded.
        /// </summary>
        public static int PortSecondary { get { return _portSecondary; } }

        /// <summary>
        /// Returns the setting of the round-robin count, which is the max-#-of
        /// consecutive jobs-to-send to an email-server before toggling between
        /// the primary and secondary email-servers.
        /// </summary>
        public static int RoundRobinCount { get { return _roundRobinCount; } }

        /// <summary>
        /// Returns the setting of the max-#-of-emails to send per UTC date.
        /// </summary>
        public static int SendCounterMax { get { return _sendCounterMax; } }

        /// <summary>
        /// Returns the setting of the time-out value in seconds.
        /// </summary>
        public static int TimeoutSec { get { return _timeoutSec; } }

        /// <summary>
        /// Returns the setting of the comma-seperated list of email addresses for us to use.
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string To { get { return _to; } }

        /// <summary>
        /// Returns the setting of the username.  If none is specified,
        /// then default network credentials are used.
        /// 
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string UserName { get { return _username; } }

        /// <summary>
        /// Returns the setting of the secondary username.  If none is specified,
        /// then default network credentials are used.
        /// 
        /// Is only available after global configs have loaded.
        /// </summary>
        public static string UserNameSecondary { get { return _usernameSecondary; } }


        /// <summary>
        /// Integer value specifying the number of milliseconds between when Email Messages (which all have a specified 'MessageKey') can be sent.
        /// If zero, no time will be waited.
        /// 
        /// The purpose is to ensure that recipients of Email notifications don't wind up getting messages out of order (such as 'Improved' before 'Warning', when the 'Warning' came first).
        /// </summary>
        public static int PendingMessagesDelayFactorMSec { get; private set; } = ParameterPendingMessagesDelayFactorLimits.DefaultInt;

        /// <summary>
        /// The name of the configurable parameter for the #-of-milliseconds between matching emails with message-keys.
        /// </summary>
        private const string ParameterPendingMessagesDelayFactor = "EmailPendingMessagesDelayFactor";

        /// <summary>
        /// See <see cref="ParameterPendingMessagesDelayFactor"/>.
        /// </summary>
        private const string ParameterPendingMessagesDelayFactorDescription = "Specifies the number of milliseconds between matching Emails with message-keys can be sent.\r\nThe purpose is to ensure that recipients of Email notifications don't wind up getting messages out of order (such as 'Improved' before 'Warning', when the 'Warning' came first).";

        /// <summary>
        /// Integer value specifying how long to wait before a message which has started to be sent can assumed to have failed and for the Pending Message count to be adjusted accordingly.
        /// Otherwise, the Pending Message count would keep growing with unsent message potentially holding up the notification system.
        /// </summary>
        public static int PendingMessagesTimeoutSecs { get; private set; } = ParameterPendingMessagesTimeoutSecsLimits.DefaultInt;

        /// <summary>
        /// The name of the configurable parameter for the min-#-of-sec-after-which-we-assume-that-an-email-has-failed to send parameter.
        /// </summary>
        private const string ParameterPendingMessagesTimeoutSecs = "EmailPendingMessagesTimeoutSecs";

        /// <summary>
        /// See <see cref="ParameterPendingMessagesTimeoutSecs"/>.
        /// </summary>
        private const string ParameterPendingMessagesTimeoutSecsDescription = "Specifies the number of seconds before a message that has started to be sent can assumed to be finished. This is a safety mechanism in case a message fails to report whether it finished sending the message.";

        /// <summary>
        /// Adds support in using <see cref="ConfigParameterContainer"/>
        /// in setting up these parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // EnableMailKit is static, so the applied value is shared by every instance. Its
            // description says a change only takes effect at process start.
            parameters.Add(new BoolConfigParameter(ParameterEnableMailKit, ParameterEnableMailKitDescription, ParameterEnableMailKitDefault, x => { EnableMailKit = x; } ));
            parameters.Add(new BoolConfigParameter(ParameterEnableSsl, ParameterEnableSslDescription, ParameterEnableSslDefault, x => { _enableSsl = x; } ));
            // The secondary SSL setting takes the primary's default.
            parameters.Add(new BoolConfigParameter(ParameterEnableSslSecondary, ParameterEnableSslSecondaryDescription, ParameterEnableSslDefault, x => { _enableSslSecondary = x; } ));
            // To and Bcc are read only from the environment, as multi-value settings checked as
            // email addresses. They reach _bcc and _to through OnSetValue handlers that join them
            // with ','.
            ConfigParameter param = new ConfigParameter(ParameterBcc, ParameterBccDescription, ParameterBccDefault, ConfigParameter.ParameterType.MultipleString , ConfigParameter.InputTypes.Environment , ConfigParameter.ExtraConditions.IsEmail, (string) null);
            param.OnSetValue += param_OnSetValueBcc;
            parameters.Add(param);
            parameters.Add(new IntConfigParameter(ParameterConsecutiveFailuresToSwitchHosts, ParameterConsecutiveFailuresToSwitchHostsDescription, ParameterConsecutiveFailuresToSwitchHostsLimits, x => { _consecutiveFailuresToSwitchHosts = x; } ));
            param = new ConfigParameter(ParameterFrom, ParameterFromDescription, ParameterFromDefault, ConfigParameter.InputTypes.All, ConfigParameter.ExtraConditions.IsEmail);
            param.OnSetValue += param_OnSetValueFrom;
            parameters.Add(param);
            parameters.Add(new StringConfigParameter(ParameterHost, ParameterHostDescription, ParameterHostDefault, ConfigParameter.InputTypes.All, x => { _host = x; } ));
            // The default is null, so there is no secondary server unless one is configured. Per
            // their descriptions, the failover, round-robin and secondary-time settings only
            // matter once a secondary server is set.
            parameters.Add(new StringConfigParameter(ParameterHostSecondary, ParameterHostSecondaryDescription, null, ConfigParameter.InputTypes.All, x => { _hostSecondary = x; } ));
            parameters.Add(new IntConfigParameter(ParameterMaxCacheSize, ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits, x => { _maxCacheSize = x; } ));
            parameters.Add(new IntConfigParameter(ParameterMaxFailures, ParameterMaxFailuresDescription, ParameterMaxFailuresLimits, x => { _maxFailures = x; } ));
            parameters.Add(new IntConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits, x => { _maxParallelJobs = x; } ));
            parameters.Add(new IntConfigParameter(ParameterRoundRobinCount, ParameterRoundRobinCountDescription, ParameterRoundRobinCountLimits, x => { _roundRobinCount = x; } ));
            parameters.Add(new IntConfigParameter(ParameterMaxSecondaryTimeSec, ParameterMaxSecondaryTimeSecDescription, ParameterMaxSecondaryTimeSecLimits, x => { _maxSecondaryTimeSec = x; } ));
            parameters.Add(new IntConfigParameter(ParameterMinMessageAgeSecOldToRemove, ParameterMinMessageAgeSecOldToRemoveDescription, ParameterMinMessageAgeSecOldToRemoveLimits, x => { _minMessageAgeSecOldToRemove = x; } ));
            parameters.Add(new IntConfigParameter(ParameterMinSleepSecBetweenFailures, ParameterMinSleepSecBetweenFailuresDescription, ParameterMinSleepSecBetweenFailuresLimits, x => { _minSleepSecBetweenFailures = x; } ));
            // The credential settings default to null; per their descriptions, leaving them unset
            // means default network credentials are used.
            parameters.Add(new StringConfigParameter(ParameterPassword, ParameterPasswordDescription, null, ConfigParameter.InputTypes.All, x => { _password = x; } ));
            parameters.Add(new StringConfigParameter(ParameterPasswordSecondary, ParameterPasswordSecondaryDescription, null, ConfigParameter.InputTypes.All, x => { _passwordSecondary = x; } ));
            // Both ports share ParameterPortLimits, so the secondary port has the same default and
            // range as the primary.
            parameters.Add(new IntConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits, ConfigParameter.InputTypes.All, x => { _port = x; } ));
            parameters.Add(new IntConfigParameter(ParameterPortSecondary, ParameterPortSecondaryDescription, ParameterPortLimits, ConfigParameter.InputTypes.All, x => { _portSecondary = x; } ));
            parameters.Add(new IntConfigParameter(ParameterSendCounterMax, ParameterSendCounterMaxDescription, ParameterSendCounterMaxLimits, x => { _sendCounterMax = x; } ));
            parameters.Add(new IntConfigParameter(ParameterTimeoutSec, ParameterTimeoutSecDescription, ParameterTimeoutSecLimits, x => { _timeoutSec = x; } ));
            param = new ConfigParameter(ParameterTo, ParameterToDescription, ParameterToDefault, ConfigParameter.ParameterType.MultipleString, ConfigParameter.InputTypes.Environment, ConfigParameter.ExtraConditions.IsEmail , (string) null);
            param.OnSetValue += param_OnSetValueTo;
            parameters.Add(param);
            
            parameters.Add(new StringConfigParameter(ParameterUserName, ParameterUserNameDescription, null, ConfigParameter.InputTypes.All, x => { _username = x; } ));
            parameters.Add(new StringConfigParameter(ParameterUserNameSecondary, ParameterUserNameSecondaryDescription, null, ConfigParameter.InputTypes.All, x => { _usernameSecondary = x; } ));

            parameters.Add(new IntConfigParameter(ParameterPendingMessagesDelayFactor, ParameterPendingMessagesDelayFactorDescription, ParameterPendingMessagesDelayFactorLimits, x => { PendingMessagesDelayFactorMSec = x; } ));
            parameters.Add(new IntConfigParameter(ParameterPendingMessagesTimeoutSecs, ParameterPendingMessagesTimeoutSecsDescription, ParameterPendingMessagesTimeoutSecsLimits, x => { PendingMessagesTimeoutSecs = x; } ));
        }

        /// <summary>
        /// Returns true if the specified email-address is legal.
        /// </summary>
        /// <returns></returns>
        public static Boolean IsValidAddress(String address)
        {
            try
            {
                MailAddress x = new MailAddress(address);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Invisible characters that are removed from email addresses.
        /// </summary>
        private static readonly char[] AddressSpecialCharactersToTrim = new[]
        {
            //Zero Width No-break Space.
            '\uFEFF',

            //Zero Width Space.
            '\u200B',

            //Mongolian Vowel Separator.
            '\u180E',

            //Narrow No-break-space.
            '\u202F',

            //Medium Mathematical-Space.
            '\u205F'
        };

        /// <summary>
        /// Fills in 'MailAddressCollection' from the comma-seperated-list of email addresses passed in via 'addresses'.
        /// </summary>
        /// <param name="addresses">Specifies the comma-seperated-list of email addresses.</param>
        /// <param name="mailAddresses">A reference to a 'MailAddressCollection'.</param>
        public static void SetSafeAddresses(String addresses, ref MailAddressCollection mailAddresses)
        {
            // This overload throws on null, whereas SetSafeAddresses(string,
            // MailAddressCollection) treats null as no addresses.
            if (addresses == null)
                throw new ArgumentNullException("addresses");

            SetSafeAddresses(addresses.Split(new []{',',';'}), ref mailAddresses);
        }

        /// <summary>
        /// Fills in 'MailAddressCollection' from the addresses passed in via 'addresses'.
        /// </summary>
        /// <param name="addresses">Specifies the email addresses.</param>
        /// <param name="mailAddresses">A reference to a 'MailAddressCollection'.</param>
        public static void SetSafeAddresses(String[] addresses, ref MailAddressCollection mailAddresses)
        {
            if (addresses == null)
                throw new ArgumentNullException("addresses");

            // A null reference is replaced with a new collection, so after this call the caller
            // always holds a non-null collection.
            if (mailAddresses != null)
            {
                mailAddresses.Clear();
            }
            else
            {
                mailAddresses = new MailAddressCollection();
            }

            SetSafeAddresses(addresses, mailAddresses);
        }

        /// <summary>
        /// Fills in 'MailAddressCollection' from the addresses passed in via 'addresses'.
        /// </summary>
        /// <param name="addresses">Specifies the email addresses.</param>
        /// <param name="mailAddresses">A reference to a 'MailAddressCollection'.</param>
        public static void SetSafeAddresses(string[] addresses, MailAddressCollection mailAddresses)
        {
            // Global-null-check.
            if (mailAddresses == null)
            {
                // A null collection is silently ignored here, while the string overloads throw for
                // it.
                return;
            }

            mailAddresses.Clear();

            // addresses must be non-null here, since its Length is read without a check.
            for (int i = 0, iLen = addresses.Length; i < iLen; i ++)
            {
                String address = SanitizeAddress(addresses[i]);
                if (IsValidAddress(address))
                {
                    // Each address is added in its sanitized, lowercased form. Invalid ones are
                    // dropped without notice.
                    mailAddresses.Add(address);
                }
            }
        }

        /// <summary>
        /// Optimized conversion for one address.
        /// </summary>
        /// <param name="addressesString"></param>
        /// <param name="mailAddresses"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void SetSafeAddresses(string addressesString, MailAddressCollection mailAddresses)
        {
            if (mailAddresses == null)
                throw new ArgumentNullException(nameof(mailAddresses));

            string sanitizedAddress;
            // A null string splits into nothing, so the collection is simply cleared.
            string[] addresses = addressesString?.Split(new[] { ',', ';' });
            int addressesLength = addresses?.Length ?? 0;

            // Prep.
            mailAddresses.Clear();
            
            // Populate.
            for (int i = 0; i < addressesLength; i++)
            {
                sanitizedAddress = SanitizeAddress(addresses[i]);
                if (IsValidAddress(sanitizedAddress))
                {
                    mailAddresses.Add(sanitizedAddress);
                }
            }
        }
        
        /// <summary>
        /// For MailKit newer message conversion
        /// </summary>
        /// <param name="addressesString"></param>
        /// <param name="mailAddresses"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void SetSafeAddresses(string addressesString, InternetAddressList mailAddresses)
        {
            if (mailAddresses == null)
                throw new ArgumentNullException(nameof(mailAddresses));

            string sanitizedAddress;
            string[] addresses = addressesString?.Split(new[] { ',', ';' });
            int addressesLength = addresses?.Length ?? 0;

            // Prep.
            mailAddresses.Clear();
            
            // Populate.
            for (int i = 0; i < addressesLength; i++)
            {
                sanitizedAddress = SanitizeAddress(addresses[i]);
                if (IsValidAddress(sanitizedAddress))
                {
                    // The sanitized address doubles as the display name.
                    MailboxAddress mailAddress = new MailboxAddress(sanitizedAddress, sanitizedAddress);
                    
                    mailAddresses.Add(mailAddress);
                }
            }
        }
        
        /// <summary>
        /// This trims the address, removes the characters in AddressSpecialCharactersToTrim
        /// wherever they occur, and lowercases the result. Null, empty or whitespace-only input
        /// comes back unchanged rather than trimmed, and it then fails IsValidAddress.
        /// </summary>
        public static string SanitizeAddress(string addr)
        {
            // Null check.
            if (String.IsNullOrWhiteSpace(addr))
            {
                return addr;
            }

            addr = addr.Trim();

            // Scanning first lets the usual clean address skip the allocations made by Split and
            // Concat.
            bool needsSanitization = false;
            foreach (char c in AddressSpecialCharactersToTrim)
            {
                if (addr.Contains(c))
                {
                    needsSanitization = true;
                    break;
                }
            }

            if (needsSanitization)
            {
                addr = String.Concat(addr.Split(AddressSpecialCharactersToTrim));
            }

            return addr.ToLowerInvariant();
        }

        /// <summary>
        /// Take a list of addresses that the user might have entered and sanitize it
        /// into a list that we can use.
        /// </summary>
        /// <param name="addressesString"></param>
        /// <returns></returns>
        public static string GetSafeAddresses(string addressesString)
        {
            StringBuilder sanitized = new StringBuilder();

            string sanitizedAddress;
            string[] addresses = addressesString?.Split(new[] { ',', ';' });
            int addressesLength = addresses?.Length ?? 0;

            // Populate.
            for (int i = 0; i < addressesLength; i++)
            {
                sanitizedAddress = SanitizeAddress(addresses[i]);
                if (IsValidAddress(sanitizedAddress))
                {
                    if (sanitized.Length > 0)
                    {
                        // The space after the comma does no harm if this output is split again,
                        // because SanitizeAddress trims each piece.
                        sanitized.Append(", ");
                    }
                    sanitized.Append(sanitizedAddress);
                }
            }

            return sanitized.ToString();
        }

        /// <summary>
        /// Count the number of addresses in the message header.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static int CountRecipients(MailMessage msg)
        {
            // This counts entries, so an address listed twice counts twice. msg must be non-null.
            int count = msg.To.Count + msg.CC.Count + msg.Bcc.Count;
            return count;
        }

        /// <summary>
        /// Count the number of addresses in the message header.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static int CountRecipients(MimeMessage msg)
        {
            int count = msg.To.Count + msg.Cc.Count + msg.Bcc.Count;
            return count;
        }

        /// <summary>
        /// A null or empty array leaves _bcc unchanged, so an empty value does not clear a list
        /// that was applied earlier.
        /// </summary>
        private static void param_OnSetValueBcc(object sender, EventArgs e)
        {
            string[] emailsBcc = ((ConfigParameter)sender).ValueStringArray;
            if (emailsBcc != null && emailsBcc.Length > 0)
            {
                _bcc = String.Join(",", emailsBcc);
            }
        }

        /// <summary>
        /// As with Bcc, a null or empty array leaves _to unchanged.
        /// </summary>
        private static void param_OnSetValueTo(object sender, EventArgs e)
        {
            string[] emailsTo = ((ConfigParameter)sender).ValueStringArray;
            if (emailsTo != null && emailsTo.Length > 0)
            {
                _to = String.Join(",", emailsTo);
            }
        }

        /// <summary>
        /// Only null is ignored; any other value replaces _from.
        /// </summary>
        private static void param_OnSetValueFrom(object sender, EventArgs e)
        {
            string from = ((ConfigParameter)sender).ValueString;
            if (from != null)
            {
                _from = from;
            }
        }

        /// <summary>
        /// Closes off the asychronous email job-pool.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts up the asychronous email job-pool.  Any number of calls to 'Start'
        /// will only get processed once.
        /// 
        /// Furthermore, once 'Stop' is called, 'Start' can't be called until a new instance
        /// is created.
        /// </summary>
        public void Start()
        {
            lock(_lockEmail)
            {
                // Repeated calls do nothing while _hasStarted is set.
                if (_hasStarted == false)
                {
                    _hasStarted = true;
                    _emailJobPool.Start();
                }
            }
        }

        /// <summary>
        /// Resumes firing off emails, provided the asychronous email job-pool has been started.
        /// If it hasn't, 'Resume' and 'Pause' will be ignored.
        /// 
        /// Note that this doesn't operate on the 'SynchronousJob' object, so those operations
        /// will continue to function as expected.
        /// </summary>
        public void Resume()
        {
            lock(_lockEmail)
            {
                if (_hasStarted == true)
                {
                    _emailJobPool.Resume();
                }
            }
        }

        /// <summary>
        /// Pauses firing off emails, provided the asychronous email job-pool has been started.
        /// If it hasn't, 'Resume' and 'Pause' will be ignored.
        /// 
        /// Note that this doesn't operate on the 'SynchronousJob' object, so those operations
        /// will continue to function as expected.
        /// </summary>
        public void Pause()
        {
            lock(_lockEmail)
            {
                if (_hasStarted == true)
                {
                    _emailJobPool.Pause();
                }
            }
        }

        /// <summary>
        /// Stops trying to fire off emails from the messages in
        /// the cache.  This will be ignored if the pool hasn't
        /// already been started.  After use, you need to start
        /// a new instance of 'EmailUtility' via the 'EmailUtility'
        /// constructor.
        /// 
        /// The time-out value is zero seconds.
        /// </summary>
        public void Stop()
        {
            // A timeout of zero milliseconds is passed to the pool's Stop.
            this.Stop(0);
        }

        /// <summary>
        /// Stops trying to fire off emails from the messages in the cache, waiting approximately
        /// limited to the amount of time specified to let this occur.  This will be ignored if
        /// the pool hasn't already been started.
        /// </summary>
        public void Stop(int timeoutMSec)
        {
            lock(_lockEmail)
            {
                if (_hasStarted == true)
                {
                    // The flag is cleared under the lock before the pool is told to stop, so any
                    // Pause or Resume that follows is ignored.
                    _hasStarted = false;
                    _emailJobPool.Stop(timeoutMSec);
                }
            }
        }

        /// <summary>
        /// Tries to send an email to 'EmailTo' with the specified subject 'subject'
        /// and body 'body'.  This utilizes the asynchronous email job pool, so the
        /// email-processing may or may not finish by the time control is returned
        /// to the main-thread.
        /// </summary>
        /// <param name="subject">The text that appears as the subject in the email-message.</param>
        /// <param name="body">The text that appears as the body in the email-message.</param>
        /// <returns>True if the email was written, false otherwise.</returns>
        public Boolean Send(String subject, String body)
        {
            // This uses the configured From, To and Bcc. ParameterToDefault and
            // ParameterBccDefault are null, so until configuration supplies To or Bcc both stay
            // null and this call returns false.
            return this.Send(_from, _to, null, _bcc, subject, body, false, null);
        }

        /// <summary>
        /// Tries to send an email to 'to' with the specified subject 'subject'
        /// and body 'body'.  This utilizes the asynchronous email job pool, so the
        /// email-processing may or may not finish by the time control is returned
        /// to the main-thread.
        /// </summary>
        /// <param name="to">The comma-seperated list of email-addresses emails are getting sent to.</param>
        /// <param name="subject">The text that appears as the subject in the email-message.</param>
        /// <param name="body">The text that appears as the body in the email-message.</param>
        /// <returns>True if the email was written, false otherwise.</returns>
        public Boolean Send(String to, String subject, String body)
        {
            // The configured Bcc is not added here or in the other overloads that take no bcc
            // argument. Only Send(subject, body) and the overloads taking bcc carry one.
            return this.Send(_from, to, null, null, subject, body, false, null);
        }

        /// <summary>
        /// Tries to send an email to 'to' with the specified subject 'subject'
        /// and body 'body'.  This utilizes the asynchronous email job pool, so the
        /// email-processing may or may not finish by the time control is returned
        /// to the main-thread.
        /// </summary>
        /// <param name="from">The email-address that appears as being sent from.</param>
        /// <param name="to">The comma-seperated list of email-addresses emails are getting sent to.</param>
        /// <param name="subject">The text that appears as the subject in the email-message.</param>
        /// <param name="body">The text that appears as the body in the email-message.</param>
        /// <returns>True if the email was written, false otherwise.</returns>
        public Boolean Send(String from, String to, String subject, String body)
        {
            return this.Send(from, to, null, null, subject, body, false, null);
        }

        /// <summary>
        /// Tries to send an email to 'to' with the specified subject 'subject'
        /// and body 'body'.  This utilizes the asynchronous email job pool, so the
        /// email-processing may or may not finish by the time control is returned
        /// to the main-thread.
        /// </summary>
        /// <param name="from">The email-address that appears as being sent from.</param>
        /// <param name="to">The comma-seperated list of email-addresses emails are getting sent to.</param>
        /// <param name="subject">The text that appears as the subject in the email-message.</param>
        /// <param name="body">The text that appears as the body in the email-message.</param>
        /// <returns>True if the email was written, false otherwise.</returns>
        public Boolean Send(String from, String to, String subject, String body, Boolean isBodyHtml)
        {
            return this.Send(from, to, null, null, subject, body, isBodyHtml, null);
        }

        /// <summary>
        /// Tries to send an email to 'to' with the specified subject 'subject'
        /// and body 'body'.  This utilizes the asynchronous email job pool, so the
        /// email-processing may or may not finish by the time control is returned
        /// to the main-thread.
        /// </summary>
        /// <param name="from">The email-address that appears as being sent from.</param>
        /// <param name="to">The comma-seperated list of email-addresses emails are getting sent to.</param>
        /// <param name="subject">The text that appears as the subject in the email-message.</param>
        /// <param name="body">The text that appears as the body in the email-message.</param>
        /// <returns>True if the email was written, false otherwise.</returns>
        public Boolean Send(String from, String to, String subject, String body, String bodyHtml)
        {
            // isBodyHtml stays false here; the HTML travels in bodyHtml alongside the plain body.
            return this.Send(from, to, null, null, subject, body, false, bodyHtml);
        }

        /// <summary>
        /// Tries to send an email to 'to' with the specified subject 'subject'
        /// and body 'body', copied to 'cc' and also blind carbon copied to 'bcc'.
        /// This utilizes the asynchronous email job pool, so the
        /// email-processing may or may not finish by the time control is returned
        /// to the main-thread.
        /// </summary>
        /// <param name="from">The email-address that appears as being sent from.</param>
        /// <param name="to">The comma-seperated list of email-addresses emails are getting sent to.</param>
        /// <param name="cc">The comma-seperated list of email-addresses emails are carbon copied to.</param>
        /// <param name="bcc">The comma-seperated list of email-addresses emails are blind carbon copied to.</param>
        /// <param name="subject">The text that appears as the subject in the email-message.</param>
        /// <param name="body">The text that appears as the body in the email-message.</param>
        /// <param name="isBodyHtml">True if the email-message's body is considered to be html.</param>
        /// <returns>True if the email got buffered, false otherwise.</returns>
        public Boolean Send(String from, String to, String cc, String bcc, String subject, String body, Boolean isBodyHtml)
        {
            return this.Send(from, to, cc, bcc, subject, body, isBodyHtml, null);
        }

        /// <summary>
        /// Tries to send an email to 'to' with the specified subject 'subject'
        /// and body 'body', copied to 'cc' and also blind carbon copied to 'bcc'.
        /// This utilizes the asynchronous email job pool, so the
        /// email-processing may or may not finish by the time control is returned
        /// to the main-thread.
        /// </summary>
        /// <param name="from">The email-address that appears as being sent from.</param>
        /// <param name="to">The comma-seperated list of email-addresses emails are getting sent to.</param>
        /// <param name="cc">The comma-seperated list of email-addresses emails are carbon copied to.</param>
        /// <param name="bcc">The comma-seperated list of email-addresses emails are blind carbon copied to.</param>
        /// <param name="subject">The text that appears as the subject in the email-message.</param>
        /// <param name="body">The text that appears as the body in the email-message.</param>
        /// <param name="isBodyHtml">True if the email-message's body is considered to be html.</param>
        /// <param name="bodyHtml">If not null, then this specifies the rich-text format of the email.</param>
        /// <returns>True if the email got buffered, false otherwise.</returns>
        public Boolean Send(String from, String to, String cc, String bcc, String subject, String body, Boolean isBodyHtml, String bodyHtml)
        {
            bool success = false;

            // At least one of to, cc and bcc must be non-empty; otherwise nothing is built and
            // false is returned without an exception. Only emptiness is checked here, so a string
            // like ", " passes.
            if ((String.IsNullOrEmpty(to) == false) || (String.IsNullOrEmpty(cc) == false) || (String.IsNullOrEmpty(bcc) == false))
            {
                EmailMessage msg = new EmailMessage(from, to, cc, bcc, subject, body, isBodyHtml, bodyHtml);
                success = this.Send(msg);
            }

            return success;
        }

        /// <summary>
        /// Tries to send the email message 'msg'.
        /// If the asynchronous email job pool is running, the message is queued there,
        /// so the email-processing may or may not finish by the time control is returned
        /// to the main-thread.  Otherwise the message is sent synchronously.
        /// </summary>
        /// <param name="msg">The email message to send.</param>
        /// <returns>True if the email got buffered, false otherwise.</returns>
        public Boolean Send(EmailMessage msg)
        {
            if (msg == null)
            {
                // A null message throws, unlike the string overloads, which return false when
                // there are no recipients.
                throw new ArgumentNullException("msg");
            }

            // This starts true because queuing reports no result. A queued message always returns
            // true, and only a direct send can return false.
            bool success = true;

            // The path follows whether the pool reports itself running, not _hasStarted.
            if (_emailJobPool.IsRunning)
            {
                _emailJobPool.Send(msg);
            }
            else
            {
                // When the pool is not running, whether it was never started or was stopped, the
                // message goes through the synchronous job and that job's result is returned.
                success = _emailJob.Send(msg);
            }

            return success;
        }

        /// <summary>
        /// No finalizer is declared, so disposing is false only when a derived class passes it. In
        /// that case nothing is released, but the instance is still marked disposed. Repeat calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _emailJobPool.Dispose();
                    // The pool is disposed before the synchronous job.
                    _emailJob.Dispose();
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Creates an instance of this object that communicates
        /// to 'EmailHost' as the host, with port 'EmailPort'.
        /// 
        /// Is only available after configs have loaded.
        /// </summary>
        public EmailUtility() : this(_host, _port, null)
        {
        }

        /// <summary>
        /// Creates an instance of this object that communicates
        /// to 'EmailHost' as the host, with port 'EmailPort'.
        /// 
        /// Is only available after configs have loaded.
        /// </summary>
        public EmailUtility(ILogger log) : this(_host, _port, log, null)
        {
        }

        /// <summary>
        /// Creates an instance of this object that communicates
        /// to 'EmailHost' as the host, with port 'EmailPort'.
        ///
        /// Is only available after configs have loaded.
        /// </summary>
        public EmailUtility(ILogger log, string cacheFileName) : this(_host, _port, log, cacheFileName)
        {
        }

        /// <summary>
        /// Creates an instance of this object that communicates
        /// to 'host' as the host, with port 'EmailPort'.
        /// 
        /// Is only available after configs have loaded.
        /// </summary>
        public EmailUtility(string host, bool? enableMailKitOverride = null) : this(host, _port, null, null, enableMailKitOverride)
        {
        }
        
        /// <summary>
        /// Creates an instance of this object that communicates
        /// to 'host' as the host, with port 'port'.
        /// </summary>
        public EmailUtility(string host, int port) : this(host, port, null)
        {
        }

        /// <summary>
        /// Creates an instance of this object that communicates
        /// to 'host' as the host, with port 'port'.
        /// </summary>
        public EmailUtility(string host, int port, ILogger log) : this(host, port, log, null)
        {
        }

        /// <summary>
        /// This lock guards _hasStarted, the pool's start, stop, pause and resume calls, and the
        /// check, reset and increment of the send counters. Each instance has its own.
        /// </summary>
        private object _lockEmail = new object();
        
        /// <summary>
        /// Creates an instance of this object that communicates
        /// to 'host' as the host, with port 'port'.
        /// </summary>
        public EmailUtility(string host, int port, ILogger log, string cacheFileName, bool? enableMailKitOverride = null)
        {
            // The pool and the job get the host and port passed in at construction. The
            // parameterless constructors pass the current _host and _port, so an instance created
            // before configuration loads keeps ParameterHostDefault and the port's DefaultInt.
            _emailJobPool = new EmailJobPool(host, port, 1, cacheFileName);
            _emailJobPool.Log = log;
            // MonitorName is the same literal for every instance. The check below adds a pool only
            // when no monitor of that name is registered yet, so a later instance's pool is not
            // added.
            _emailJobPool.MonitorName = "logger-email";
            _emailJobPool.MonitorDescription = "Displays the logger-email stats for the given application.";
            // The pool and the synchronous job share these handlers. The daily limit and the
            // counters therefore cover queued and direct sends alike.
            _emailJobPool.OnAfterSend += email_OnAfterSend;
            _emailJobPool.OnBeforeSend += email_OnBeforeSend;

            // Only the synchronous job receives enableMailKitOverride; the pool is built without
            // it.
            _emailJob = new EmailJob(host, port, enableMailKitOverride);
            _emailJob.Log = log;
            _emailJob.OnAfterSend += email_OnAfterSend;
            _emailJob.OnBeforeSend += email_OnBeforeSend;

            lock(_lockEmail)
            {
                // The indexer is expected to return null when no monitor is registered under this
                // name.
                if (MivoRia.Common.Core.Monitor.MonitorQuerySingleton.Instance[_emailJobPool.MonitorName] == null)
                {
                    MivoRia.Common.Core.Monitor.MonitorQuerySingleton.Instance.Add(_emailJobPool);
                }
            }
        }

        public EmailJobPool AsynchronousJobPool { get { return _emailJobPool; } }

        public bool HasStarted { get { lock(_lockEmail) { return _hasStarted; } } }

        /// <summary>
        /// Accumulated metrics of total messages sent.
        /// </summary>
        public long SendCounter { get { return Interlocked.Add(ref _sendCounter , 0); } }
        /// <summary>
        /// This field is read through Interlocked.Add(ref, 0), so the 64-bit value is read
        /// atomically without the lock. It counts attempts, not successes. CanSendEmail resets it,
        /// so it covers the current counting period rather than the life of the process.
        /// </summary>
        private long _sendCounter;

        /// <summary>
        /// Accumulated metrics of total messages that were successfully sent.
        /// </summary>
        public long SendCounterSuccess { get { return Interlocked.Add(ref _sendCounterSuccess , 0); } }
        private long _sendCounterSuccess;

        /// <returns>The synchronous job-object.</returns>
        public EmailJob SynchronousJob { get { return _emailJob; } }

        /// <summary>
        /// When this message fires off, it returns information
        /// about the email that was sent.
        /// </summary>
        private void email_OnAfterSend(object sender, EmailEventArgs e)
        {
            // Every attempt is counted, failed or not, so failures also use up the SendCounterMax
            // allowance for the day.
            IncrementSendCounter( e.Success );

            // Get the "Instance", so no chance of a stale reference.
            MivoRia.Common.Core.Threading.TimeIntervalMetricJob timeIntervalMetricJob = MivoRia.Common.Core.Threading.TimeIntervalMetricJob.Instance;
            // The metric value is 2 for a send through the secondary server and 1 for the primary.
            // The null-conditional skips the metric when no TimeIntervalMetricJob instance exists.
            timeIntervalMetricJob?.AddMetric("logger-email" , DateTime.UtcNow, e.UseSecondary ? 2 : 1 , e.Success );
        }

        /// <summary>
        /// When this message fires off, it returns information
        /// about the email that's about to get sent.
        /// </summary>
        private void email_OnBeforeSend(object sender, EmailEventArgs e)
        {
            // Determine if we can send the email.
            e.Cancel = !this.CanSendEmail();
        }

        /// <summary>
        /// Returns true if we still can send an email, or false if we're at our max according to
        /// <see cref="ParameterSendCounterMax"/>.
        /// </summary>
        /// <returns></returns>
        private Boolean CanSendEmail()
        {
            // Receives read-only access.
            Boolean canSendEmail = (_sendCounterMax == 0);

            // Do we adhere to '_sendCounterMax'?
            if (canSendEmail == false)
            {
                // The counter read, the date stamp and the reset all run under the same lock that
                // IncrementSendCounter takes, so a reset can't interleave with an increment.
                lock(_lockEmail)
                {
                    // Cache it for later use.
                    long sendCounter = this.SendCounter;
                    // The limit is keyed on the UTC date, not a rolling 24 hours, and the counter
                    // is only reset inside the over-limit branch below, never at midnight. With a
                    // max of 100, 60 sends on Monday and 40 on Tuesday bring it to 100. The next
                    // check on Tuesday then sees the stamped Monday date earlier than Tuesday,
                    // resets to zero and lets the send through.
                    DateTime utcDateNow = DateTime.UtcNow.Date;

                    // First time?
                    if (sendCounter == 0)
                    {
                        // A zero counter means nothing has been counted since the process started
                        // or since the last reset. This branch stamps the date that later resets
                        // compare against.
                        _firstSendOfDateUtc = utcDateNow;
                        canSendEmail = true;
                    }
                    else
                    {
                        // Set the return value.
                        canSendEmail = (sendCounter < _sendCounterMax);

                        // If it's a different day, then reset the counter.
                        if ((canSendEmail == false) && (_firstSendOfDateUtc < utcDateNow))
                        {
                            // Reset it for the day.
                            _firstSendOfDateUtc = utcDateNow;
                            // Both counters restart, so SendCounter and SendCounterSuccess
                            // describe only the new counting period. Interlocked keeps each write
                            // atomic for the getters, which read without the lock.
                            Interlocked.Exchange(ref _sendCounter, 0);
                            Interlocked.Exchange(ref _sendCounterSuccess, 0);

                            canSendEmail = true;
                        }
                    }
                }
                // Fall through..
            }

            // Fall through..
            return canSendEmail;
        }

        /// <summary>
        /// Increments <see cref="_sendCounter"/> and if the email
        /// sent successfully, it'll increment <see cref="_sendCounterSuccess"/>
        /// also.
        /// </summary>
        /// <param name="success"></param>
        private void IncrementSendCounter(Boolean success)
        {
            lock(_lockEmail)
            {
                // Interlocked is still needed inside the lock, because SendCounter and
                // SendCounterSuccess read these fields without taking it.
                Interlocked.Increment(ref _sendCounter);
                if (success)
                {
                    Interlocked.Increment(ref _sendCounterSuccess);
                }
            }
        }
    }
}
