/*
 * Collects named application-check values, split into breakdowns, into a dictionary persisted to a
 * cache file, and raises notifications when those checks trigger. Producers call the Add
 * overloads. Each periodic DoWork first removes stale data on its own slower interval, then
 * creates empty containers for feeder-defined checks marked to run on no data, then evaluates
 * triggers on every container. Containers call back into SendNotification, which queues e-mails
 * and, when configured, a JSON record posted to an HTTP endpoint with a support link. The class is
 * a process-wide singleton created once through Init and queried through the monitor pages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text;
using System.Text.Json;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// Singleton job keyed by check name. Dictionary access is guarded by the base class's
	/// _lockDictionary, and _hasChanged decides whether a write pass actually saves to disk.
	/// </summary>
	public class ApplicationCheckJob : DictionaryJob<string, ApplicationCheckContainer>, IMonitorQuery, IApplicationCheck
    {
		#region Constants
		public const string ClassName = nameof(ApplicationCheckJob);
		/// <summary>
		/// Shared symmetric decryptor used only to turn the base64 token data and key parameters
		/// into the API bearer token in SendNotification.
		/// </summary>
		public static readonly EncryptUtility EncryptSymmetricRinjdael = new EncryptUtility(EncryptUtility.Choice.AES_Rinjdael, false);

		private const string ParameterEmailFrom = "ApplicationCheckJobNotificationEmailFrom";
		private const string ParameterEmailFromDefault = "noreply@alerts.example";
		private const string ParameterEmailFromDescription = "Specifies the email 'from' address to use when sending out email notifications.";
		private const string ParameterCleanupFrequencySecs = "ApplicationCheckJobCleanupFrequencySecs";
		private static readonly ConfigParameterIntegerLimits ParameterCleanupFrequencySecsLimits = new ConfigParameterIntegerLimits(3600, 300, 86400);
		private const string ParameterCleanupFrequencySecsDescription = "Specifies the number of minutes between data cleanups of this class's dictionary.";
		private const string ParameterCheckTriggerFrequencySecs = "ApplicationCheckJobCheckTriggerFrequencySecs";
		private static readonly ConfigParameterIntegerLimits ParameterCheckTriggerFrequencySecsLimits = new ConfigParameterIntegerLimits(60, 30, 300);
		private const string ParameterCheckTriggerFrequencySecsDescription = "Specifies the number of minutes between checks for triggers.";
		public const string ParameterLogicMonitorApiTokenData = ClassName + "LogicMonitorApiTokenData";
		private const string ParameterLogicMonitorApiTokenDataDescription = "Specifies the LogicMonitor API Token data (base64, Rijndael encrypted) to use for sending API data to LM.";
		public const string ParameterLogicMonitorApiTokenKey = ClassName + "LogicMonitorApiTokenKey";
		private const string ParameterLogicMonitorApiTokenKeyDescription = "Specifies the LogicMonitor API Token key (base64, Rijndael symmetric encrypted) to use for sending API data to LM.";
		private const string ParameterLogicMonitorApiUrl = ClassName + "LogicMonitorApiUrl";
		private const string ParameterLogicMonitorApiUrlDescription = "Specifies the LogicMonitor API URL to use for sending API data to LM.";
		private const string ParameterLogicMonitorApiUrlDefault = "https://sandbox.logicmonitor.example/rest/log/ingest";

		/// <summary>
		/// Query-string keys read by GetMonitorResults.
		/// BuildPartitionToSchedulerInstantTestParameters reuses them to link back to this job's
		/// own monitor page.
		/// </summary>
		internal const string MonitorCheckName = "c";
		internal const string MonitorBreakdownName = "b";
		private const string Filename = "application_checks_cache.dat.gz";
		private const string EmailCacheFileName = "application_checks_cache_job_email_cache.dat.gz";

		private static readonly string TimeIntervalMonitorDescriptionCleanup = "This measures the cleanup of the ApplicationCheckJob.<br/>The successes represent the number of times that cleanup ran (failures aren't applicable).<br/>The averaging counter represents the number of records removed (prior to the Wallaman Q1-2020 release, this was the number of total records held at the start of cleanup)";
		private static readonly string TimeIntervalMonitorDescriptionCheckTriggers = "This measures the checked triggers in the ApplicationCheckJob.<br/>The successes represent the number of times that CheckTriggers ran (failures aren't applicable).<br/>The averaging counter represents the number of records with affected triggers (prior to Wallaman Q1-2020 release, this was the number of total records held at the start of check triggers).";
		private static readonly string TimeIntervalMonitorDescriptionSendNotificationEmail = "This counts the times Email messages got queued up for application-check notifications, whereby the averaging-counter measures the number of emails that got issued per each notification in the ApplicationCheckJob.";
		private static readonly string TimeIntervalMonitorDescriptionSendNotificationLM = "This counts the times LM messages got queued up for application-check notifications in the ApplicationCheckJob.";
		#endregion

		#region Members
		/// <summary>
		/// Guards only the creation of _instance in Init, not the dictionary.
		/// </summary>
		private static object _lockObject = new object();
		private static ApplicationCheckJob _instance;
		/// <summary>
		/// Static so the configuration callbacks registered in AddParameters can set them before or
		/// after the instance exists. The cleanup interval is re-read on every DoWork, so a change
		/// applies on the next run.
		/// </summary>
		private static int _cleanupFreqSecs = ParameterCleanupFrequencySecsLimits.DefaultInt;
		private static int _triggerFreqSecs = ParameterCheckTriggerFrequencySecsLimits.DefaultInt;
		private static string _fromEmail = ParameterEmailFromDefault;
		
		/// <summary>
		/// Used as a concurrent set of disabled check names; the bool value is never read.
		/// </summary>
		private readonly ConcurrentDictionary<string, bool> _disabledChecksSet = new ConcurrentDictionary<string, bool>();

		private ApplicationCheckBreakdown _lastNotifiedCheck;
		private bool _hasChanged;
		private bool _isUnitTestMode;
		private bool _wasLastNotificationAnImprovement;
		/// <summary>
		/// DateTime.MinValue means cleanup has not run yet, which forces a cleanup on the first
		/// DoWork.
		/// </summary>
		private DateTime _dateLastCleanup;
		/// <summary>
		/// Latest feeder timestamp already processed by PopulateNoDataChecks; MinValue forces the
		/// first scan.
		/// </summary>
		private DateTime _lastFeederTime;

		private EmailJobPool _emailJobPool;
		private FeederApplicationCheckJob _feederApplicationCheckJob;
		private FeederMachineJob _feederMachineJob;
		private WebEndpointQueueJobPool _httpEndpointQueueJobPool;

		private TimeIntervalMetricJob _timeIntervalJob;
		#endregion

		#region Properties
		public static ApplicationCheckJob Instance
		{
			get { return _instance; }
		}

		public static string LogicMonitorApiUrl { get; set; } = ParameterLogicMonitorApiUrlDefault;
		public static string LogicMonitorApiTokenData { get; set; }
		public static string LogicMonitorApiTokenForTesting { get; set; }
		public static string LogicMonitorApiTokenKey { get; set; }

		public bool HasChanged
		{
			get { return _hasChanged; }
		}

		public ApplicationCheckBreakdown LastNotifiedCheck
		{
			get { return _lastNotifiedCheck; }
			set { _lastNotifiedCheck = value; }
		}

		public bool WasLastNotificationAnImprovement
		{
			get { return _wasLastNotificationAnImprovement; }
		}

		public bool IsUnitTestMode
		{
			get { return _isUnitTestMode; }
			set { _isUnitTestMode = value; }
		}

		public string MonitorName
		{
			get { return "application-check-job"; }
		}

		public string MonitorDescription
		{
			get { return "Displays the application checks and their statistics for checks activated on this machine.\nUse " + MonitorCheckName + " to specify the check name.\nUse " + MonitorBreakdownName + " to specify the breakdown name."; }
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// The base class persists the dictionary to Filename under the cache directory. The run
		/// interval starts from the trigger frequency, so trigger checks set the job's pace.
		/// </summary>
		private ApplicationCheckJob() : base(Filename, FileUtility.DirectoryCache)
		{
			RunFrequencySec = _triggerFreqSecs;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Must be called exactly once; a second call throws SingletonAlreadyInitializedException
		/// rather than returning the existing instance. Registering with MonitorQuerySingleton
		/// makes GetMonitorResults reachable from the monitor pages.
		/// </summary>
		public static ApplicationCheckJob Init()
		{
			lock (_lockObject)
			{
				if (_instance == null)
				{
					_instance = new ApplicationCheckJob();
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// The trigger-frequency callback also pushes the new value into a live instance's
			// RunFrequencySec. Without that, a changed setting would only take effect for an
			// instance created afterwards.
			parameters.Add(new IntConfigParameter(ParameterCheckTriggerFrequencySecs, ParameterCheckTriggerFrequencySecsDescription, ParameterCheckTriggerFrequencySecsLimits,
				(int x) => {
					_triggerFreqSecs = x;
					if (_instance != null)
					{
						_instance.RunFrequencySec = _triggerFreqSecs;
					}
				}));
			parameters.Add(new IntConfigParameter(ParameterCleanupFrequencySecs, ParameterCleanupFrequencySecsDescription, ParameterCleanupFrequencySecsLimits, x => _cleanupFreqSecs = x));
			parameters.Add(new StringConfigParameter(ParameterEmailFrom, ParameterEmailFromDescription, ParameterEmailFromDefault, x => _fromEmail = x));
			// The token data and key default to empty, which leaves API notifications disabled
			// unless LogicMonitorApiTokenForTesting is set.
			parameters.Add(new StringConfigParameter(ParameterLogicMonitorApiTokenData, ParameterLogicMonitorApiTokenDataDescription, string.Empty, x => LogicMonitorApiTokenData = x));
			parameters.Add(new StringConfigParameter(ParameterLogicMonitorApiTokenKey, ParameterLogicMonitorApiTokenKeyDescription, string.Empty, x => LogicMonitorApiTokenKey = x));
			parameters.Add(new StringConfigParameter(ParameterLogicMonitorApiUrl, ParameterLogicMonitorApiUrlDescription, ParameterLogicMonitorApiUrlDefault, x => LogicMonitorApiUrl = x));
		}

		public override bool DoWork()
		{
			return DoWork(DateTime.UtcNow);
		}

		/// <summary>
		/// Cleanup is time-gated. For example, with _cleanupFreqSecs at 3600 and a last cleanup at
		/// 10:00:00, a run at 10:59:59 (3599 s) skips it and a run at 11:00:00 performs it. No-data
		/// containers are added before CheckTriggers, so checks created in this pass are evaluated
		/// in the same pass.
		/// </summary>
		public bool DoWork(DateTime utcNow)
		{
			base.DoWork();

			if (_dateLastCleanup == DateTime.MinValue || (utcNow - _dateLastCleanup).TotalSeconds >= _cleanupFreqSecs)
			{
				Cleanup(utcNow);
				_dateLastCleanup = utcNow;
			}

			PopulateNoDataChecks();
			CheckTriggers(utcNow);

			return true;
		}

		/// <summary>
		/// Besides the base data, this resets the disabled-check set and the last-notification
		/// state, so tests that reuse the singleton start without leftovers.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_disabledChecksSet.Clear();
			_lastNotifiedCheck = null;
			_wasLastNotificationAnImprovement = false;
		}

		/// <summary>
		/// Requires FeederApplicationCheckJob to be initialized first, otherwise it throws. The
		/// feeder machine job may be null, and the lookups that use it tolerate that. In unit-test
		/// mode the e-mail pool is created but not started.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			_timeIntervalJob = TimeIntervalMetricJob.Instance;
			_emailJobPool = new EmailJobPool(EmailUtility.Host, EmailUtility.Port, 1, EmailCacheFileName);
			if (!_isUnitTestMode)
			{
				_emailJobPool.Start();
			}
			_httpEndpointQueueJobPool = WebEndpointQueueJobPool.Instance;
			_feederApplicationCheckJob = FeederApplicationCheckJob.Instance;
			if(_feederApplicationCheckJob == null)
			{
				throw new SingletonNotInitializedException(nameof(FeederApplicationCheckJob));
			}
			_feederMachineJob = FeederMachineJob.Instance;
		}

		/// <summary>
		/// A read always goes to the base. A write only happens when something changed since the
		/// last pass. The flag is cleared after either, so freshly loaded data is not written
		/// straight back.
		/// </summary>
		public override void ReadWrite(bool read)
		{
			if (read || _hasChanged)
			{
				base.ReadWrite(read);
				_hasChanged = false;
			}
		}

        /// <summary>
        /// Three outcomes. With c naming a known check and b naming one of its breakdowns, only
        /// that breakdown is shown. With a known check but a missing or unknown b, the container is
        /// shown plus its default (empty-named) breakdown if present. Otherwise an overview with
        /// the count and a pivoted table of all checks is shown. For example, c=Foo&amp;b=Bar gives
        /// the title "application-check-job:c=Foo,b=Bar".
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
			string checkName = null;
            string breakdown = null;
			string title = MonitorName;
			MonitorFormat format = MonitorFormat.Default;
			if ((parameters != null) && (parameters.TryGetValue(MonitorCheckName, out checkName)))
			{
				title += $":{MonitorCheckName}={checkName}";
                // The breakdown key is only read when a check name was supplied, so b alone falls
                // through to the overview.
                if (parameters.TryGetValue(MonitorBreakdownName, out breakdown))
                {
                    title += $",{MonitorBreakdownName}={breakdown}";
                }
			}
            HtmlWriter w = new HtmlWriter();

            w.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, title));
            lock (_lockDictionary)
            {
                ApplicationCheckContainer check;
                if (!string.IsNullOrEmpty(checkName) && _dictionaryData.TryGetValue(checkName, out check))
				{
                    ApplicationCheckBreakdown checkBreakdown;
                    if (!string.IsNullOrEmpty(breakdown) && check.TryGetValue(breakdown, out checkBreakdown))
					{
                        w.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, checkBreakdown));
					}
					else
					{
                        w.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, check));
                        if (check.TryGetValue(string.Empty, out checkBreakdown))
						{
                            w.Hr().Bold("Default Breakdown:").Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, checkBreakdown));
						}
					}
				}
				else
				{
                    w.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format))
                        .TableKeyValueRecord("Count", Count)
                        .TableEnd()
                        .Hr()
                        .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format,
                        _dictionaryData.Values));
				}
            }

            return w.ToString();
        }

		/// <summary>
		/// The convenience overloads all funnel into the four-argument Add. A bool becomes 1.0 or
		/// 0.0, an omitted breakdown becomes string.Empty (the default breakdown), and an omitted
		/// time becomes null.
		/// </summary>
		public void Add(string checkKey, bool isSuccess)
		{
			Add(checkKey, string.Empty, isSuccess ? 1.0 : 0.0, null);
		}
		public void Add(string checkKey, string breakdown, bool isSuccess)
		{
			Add(checkKey, breakdown, isSuccess ? 1.0 : 0.0, null);
		}
		public void Add(string checkKey, double value)
		{
			Add(checkKey, string.Empty, value, null);
		}
		public void Add(string checkKey, string breakdown, double value)
		{
			Add(checkKey, breakdown, value, null);
		}
		public void Add(string checkKey, bool isSuccess, DateTime? utcNowOverride)
		{
			Add(checkKey, string.Empty, isSuccess ? 1.0 : 0.0, utcNowOverride);
		}
		public void Add(string checkKey, double value, DateTime? utcNowOverride)
		{
			Add(checkKey, string.Empty, value, utcNowOverride);
		}
		public void Add(string checkKey, string breakdown, bool isSuccess, DateTime? utcNowOverride)
		{
			Add(checkKey, breakdown, isSuccess ? 1.0 : 0.0, utcNowOverride);
		}
		/// <summary>
		/// The container is found or created under the dictionary lock, but the value itself is
		/// added to the container after the lock is released. If the dictionary is still null, the
		/// value is dropped without error.
		/// </summary>
		public void Add(string checkKey, string breakdown, double value, DateTime? utcNowOverride)
		{
            ApplicationCheckContainer check = null;
			bool isInit = false;
			lock (_lockDictionary)
			{
				isInit = (_dictionaryData != null);
				if (isInit && !_dictionaryData.TryGetValue(checkKey, out check))
				{
					check = new ApplicationCheckContainer(checkKey);
					_dictionaryData[checkKey] = check;
				}
			}
			if (isInit)
			{
				check.Add(breakdown, value, utcNowOverride);

				_hasChanged = true;
			}
		}

		/// <summary>
		/// Counts containers whose own CheckTriggers reported a change. Any change marks the job
		/// dirty so the next ReadWrite persists it. The count is recorded as this run's metric
		/// value.
		/// </summary>
		public void CheckTriggers(DateTime utcNow)
		{
			LoggerTimer timer = new LoggerTimer(Log);
			timer.Start();
			int counter = 0;
			lock (_lockDictionary)
			{
				foreach (ApplicationCheckContainer check in _dictionaryData.Values)
				{
					if (check.CheckTriggers(utcNow))
					{
						++counter;
					}
				}
			}
			if (counter > 0)
			{
				_hasChanged = true;
			}
			timer.Counter = counter;
			timer.Stop();

			_timeIntervalJob.AddMetric(ClassName + "-" + nameof(CheckTriggers), utcNow, 0, true, timer.Counter, false, null, null, TimeIntervalMonitorDescriptionCheckTriggers);
		}

		/// <summary>
		/// Expands macros in a feeder message through ApplyMacros, using the given breakdown as the
		/// source of values.
		/// </summary>
		public string ComposeMessage(string message, ApplicationCheckBreakdown checkBreakdown)
		{
			return StringUtility.ComposeMacroData(message, (string keyword, string[] parameters, out string result) =>
			{
				return ApplyMacros(checkBreakdown, keyword, parameters, out result);
			});
		}

		/// <summary>
		/// Disabling is idempotent; enabling an unknown name is a no-op.
		/// </summary>
		public void DisableCheck(string checkName)
		{
			_disabledChecksSet[checkName] = true;
		}

		public void EnableCheck(string checkName)
		{
			_disabledChecksSet.TryRemove(checkName, out _);
		}

		public bool IsCheckEnabled(string checkName)
		{
			return !_disabledChecksSet.ContainsKey(checkName);
		}

		/// <summary>
		/// Only acts when the feeder has delivered data (full or delta, whichever is later) newer
		/// than the last scan. It gives every active check marked DoCheckOnNoData a container with
		/// a default breakdown, so trigger evaluation sees it even if no value was ever added.
		/// </summary>
		private void PopulateNoDataChecks()
		{
			DateTime fullFeedDate = _feederApplicationCheckJob.LastFullFeedUtc;
			DateTime deltaFeedDate = _feederApplicationCheckJob.LastDeltaFeedUtc;
			DateTime feederDate = (fullFeedDate > deltaFeedDate) ? fullFeedDate : deltaFeedDate;
			if (_lastFeederTime == DateTime.MinValue || _lastFeederTime < feederDate)
			{
				_lastFeederTime = feederDate;
				int[] keys = _feederApplicationCheckJob.GetDictionaryKeys();
				int count = (keys != null) ? keys.Length : 0;
				if (count > 0)
				{
					lock (_lockDictionary)
					{
						for (int i = 0; i < count; ++i)
						{
							FeederApplicationCheck feedApplicationCheck = _feederApplicationCheckJob[keys[i]];
							if (feedApplicationCheck != null)
							{
								string name = feedApplicationCheck.Name;
								// Existing containers are left untouched. Before creating one, the
								// check is confirmed again through GetApplicationCheck by name.
								if (feedApplicationCheck.DoCheckOnNoData && feedApplicationCheck.IsActive && (!_dictionaryData.ContainsKey(name)))
								{
									FeederApplicationCheck feedApplicationCheckLatest = _feederApplicationCheckJob.GetApplicationCheck(name);
									if (feedApplicationCheckLatest != null && feedApplicationCheckLatest.DoCheckOnNoData && feedApplicationCheckLatest.IsActive)
									{
										_dictionaryData[name] = ApplicationCheckContainer.CreateWithDefaultBreakdown(name);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The last-notified breakdown and improvement flag are recorded before the unit-test early
		/// return, so tests can inspect what would have been sent. Nothing is sent when the
		/// breakdown has no feeder check.
		/// </summary>
		internal void SendNotification(ApplicationCheckBreakdown checkBreakdown, bool isImproved)
		{
			_wasLastNotificationAnImprovement = isImproved;
			_lastNotifiedCheck = checkBreakdown;
			if (_isUnitTestMode)
			{
				return;
			}

			FeederApplicationCheck feedApplicationCheck = checkBreakdown.FeederApplicationCheck;
			if (feedApplicationCheck == null)
			{
				return;
			}

			string machine = Environment.MachineName;
			string checkName = checkBreakdown.CheckName;
			AvailableApplicationType type = _feederApplicationCheckJob.ApplicationType;
			string applicationName = type.ToString();
			// For example, with an improved check "DiskSpace" on machine HOST1, the subject reads
			// "(IMPROVED) <application type>: Check on DiskSpace - HOST1".
			string subject = ((isImproved) ? "(IMPROVED) " : string.Empty) + applicationName + ": Check on " + checkName + " - " + machine;
			StringBuilder body = new StringBuilder();
			body.AppendLine("Application Name: " + applicationName);
			body.AppendLine("Machine Name: " + machine);
			body.AppendLine("Check Name: " + checkName);
			string breakdownName = checkBreakdown.BreakdownName;
            body.AppendLine("Breakdown: " + breakdownName);
            string message = feedApplicationCheck.Message;
			if (!string.IsNullOrEmpty(message))
			{
				body.AppendLine(string.Empty);
				body.AppendLine(ComposeMessage(message, checkBreakdown));
			}
			DateTime utcNowMetric = DateTime.UtcNow;
			string bodyString = body.ToString();
			// One e-mail is queued per recipient, keyed by check id and address. The metric counts
			// the recipients, and it is only recorded when at least one e-mail was queued.
			string[] toEmails = feedApplicationCheck.DoNotificationEmail ? feedApplicationCheck.ArrayEmails : null;
			int count = (toEmails != null) ? toEmails.Length : 0;
			if (0 < count)
			{
				for (int i = 0; i < count; ++i)
				{
					EmailMessage email = new EmailMessage(_fromEmail, toEmails[i], subject, bodyString)
					{
						MessageKey = $"{feedApplicationCheck.Id}|{toEmails[i]}",
						MessageOrder = _emailJobPool.GetNextOrderNumber()
					};
					_emailJobPool.Enqueue(email);
				}

				_timeIntervalJob.AddMetric(ClassName + "-" + nameof(SendNotification) + "-Email", utcNowMetric, 0, true, count, false, null, null, TimeIntervalMonitorDescriptionSendNotificationEmail);
			}

			if (feedApplicationCheck.DoNotificationApi && _httpEndpointQueueJobPool != null)
			{
				string bearerIdUrl = LogicMonitorApiUrl;
				// The testing token takes precedence. Otherwise the token is decrypted from the
				// base64 data and key. A decode or decrypt failure is only logged as a warning,
				// which leaves the token empty so the API post is skipped.
				string bearerIdToken = LogicMonitorApiTokenForTesting?.Trim();
				if (string.IsNullOrEmpty(bearerIdToken))
				{
					string bearerBytes64 = LogicMonitorApiTokenData?.Trim();
					string bearerKeyBytes64 = LogicMonitorApiTokenKey?.Trim();
					if (!string.IsNullOrEmpty(bearerBytes64) && !string.IsNullOrEmpty(bearerKeyBytes64))
					{
						try
						{
							byte[] bearerBytes = Convert.FromBase64String(bearerBytes64);
							byte[] bearerKeyBytes = Convert.FromBase64String(bearerKeyBytes64);
							byte[] bytes = EncryptSymmetricRinjdael.Decrypt(bearerBytes, bearerKeyBytes);
							bearerIdToken = Encoding.UTF8.GetString(bytes);
						}
						catch(Exception ex)
						{
							Log?.Warn(Logger.GetExceptionMessage(ex));
						}
					}
				}

				if (!string.IsNullOrEmpty(bearerIdUrl) && !string.IsNullOrEmpty(bearerIdToken))
				{
					Dictionary<string, object> body2 = BuildApplicationCheckRecord(subject, bodyString, isImproved, applicationName, machine, GetSupportUrl(checkBreakdown, applicationName), checkName);
					// The endpoint receives a JSON array holding a single record.
					string bodyPost = JsonSerializer.Serialize(new[] { body2 });

					string header;
					// A token starting with "CPID" is used verbatim as the header text. Any other
					// token becomes an "Authorization: Bearer" header. Either way, a
					// CRLF-separated Content-Type line follows.
					if (bearerIdToken.StartsWith("CPID"))
					{
						// LM LogIngest api
						header = bearerIdToken;
					}
					else
					{
						// LM REST api
						AuthenticationHeaderValue authorization = new AuthenticationHeaderValue("Bearer", bearerIdToken);
						header = ("Authorization: " + authorization.ToString().Trim());
					}
					header += "\r\nContent-Type: application/json";
					string bodyString2 = bodyPost.ToString();
					WebEndpointData webData = new WebEndpointData()
					{
						MessageKey = $"{feedApplicationCheck.Id}|{bearerIdUrl}",
						MessageOrder = WebEndpointQueueJobPool.GetNextOrderNumber(),
						PostData = Encoding.UTF8.GetBytes(bodyString2),
						Url = bearerIdUrl,
						Headers = header
					};
					_httpEndpointQueueJobPool.Enqueue(webData);

					_timeIntervalJob.AddMetric(ClassName + "-" + nameof(SendNotification) + "-LM", utcNowMetric, 0, true, 0, false, null, null, TimeIntervalMonitorDescriptionSendNotificationLM);
				}
			}
		}

		/// <summary>
		/// The record's message repeats the subject, a blank line and the e-mail body. The log
		/// level and alert state both switch on isImproved, and the timestamp uses the round-trip
		/// "O" format.
		/// </summary>
		private Dictionary<string, object> BuildApplicationCheckRecord(string subject, string body, bool isImproved, string applicationName, string machineName, string supportUrl, string checkName)
		{
			string message = subject + Environment.NewLine + Environment.NewLine + body;
			Dictionary<string, object> body2 = new Dictionary<string, object>();
			body2["message"] = message;
			body2["timestamp"] = DateTime.UtcNow.ToString("O");
			body2["log_level"] = (isImproved ? "IMPROVED" : "WARNING");
			body2["application_name"] = applicationName;
			body2["machine_name"] = machineName;
			body2["environment"] = AutoInstall.ConfigType;
			body2["support_url"] = supportUrl;
			body2["check_name"] = checkName;
			body2["alert_state"] = (isImproved ? "improved" : "active");
			body2["notification_source"] = "application_check";
			body2["_lm.resourceId"] = new object[]
			{
				new Dictionary<string, string> { ["system.displayName"] = machineName },
				new Dictionary<string, string> { ["system.hostname"] = machineName }
			};
			body2["_op"] = "OR";
			return body2;
		}

		/// <summary>
		/// Keyword matching is case-insensitive through ToLower. An unknown keyword yields false
		/// with a null result. Average and total use "n3", so 1234.5 becomes "1,234.500" under a
		/// culture that uses comma grouping.
		/// </summary>
		private bool ApplyMacros(ApplicationCheckBreakdown checkBreakdown, string keyword, string[] parameters, out string result)
		{
			bool isFound = true;
			switch (keyword.ToLower())
			{
				case "applicationname":
					AvailableApplicationType applicationType = _feederApplicationCheckJob.ApplicationType;
					result = applicationType.ToString();
					break;
				case "average":
					double average = checkBreakdown.Average;
					result = average.ToString("n3");
					break;
				case "breakdownname":
					result = checkBreakdown.BreakdownName;
					break;
				case "checkname":
				case "name":
					result = checkBreakdown.CheckName;
					break;
				case "count":
					int counter = checkBreakdown.Counter;
					result = counter.ToString();
					break;
				case "failures":
					int failures = checkBreakdown.Failures;
					result = failures.ToString();
					break;
				case "initialtriggerutc":
					result = DateTimeUtility.GetString(checkBreakdown.InitialTriggerTime, DateTimeUtility.Format.Utc);
					break;
				case "machinename":
					result = Environment.MachineName;
					break;
				// The first parameter is itself macro-expanded, then compared with each feeder
				// machine's external and internal IP. The first match supplies the name; otherwise
				// the result stays "unknown machine".
				case "machinenamefromip":
					result = "unknown machine";
					if (parameters.Length > 0)
					{
						string ipAddress = parameters[0];
						if (!string.IsNullOrEmpty(ipAddress))
						{
							ipAddress = ComposeMessage(ipAddress, checkBreakdown);
							int[] keys = _feederMachineJob?.GetDictionaryKeys();
							int count = (keys != null) ? keys.Length : 0;
							for (int i = 0; i < count; ++i)
							{
								FeederMachine machine = _feederMachineJob[keys[i]];
								if ((machine != null) && ((machine.IPAddressExternal == ipAddress) || (machine.IPAddress == ipAddress)))
								{
									result = machine.Name;
									break;
								}
							}
						}
					}
					break;
				case "total":
					double total = checkBreakdown.TotalValue;
					result = total.ToString("n3");
					break;
				default:
					result = null;
					isFound = false;
					break;
			}

			return isFound;
		}

		/// <summary>
		/// Each container prunes its own data first. Containers left empty are collected and
		/// removed after the loop, because the dictionary cannot be modified while it is being
		/// enumerated. The number removed becomes the metric value.
		/// </summary>
		private void Cleanup(DateTime utcNow)
		{
			LoggerTimer timer = new LoggerTimer(Log);
            timer.Start();
            int totalCount;
			List<string> keysToRemove = new List<string>();
            lock (_lockDictionary)
            {
                totalCount = _dictionaryData.Count;
                foreach (KeyValuePair<string, ApplicationCheckContainer> kvp in _dictionaryData)
                {
                    ApplicationCheckContainer check = kvp.Value;
                    check.Cleanup(utcNow);
                    if (check.Count == 0)
                    {
                        keysToRemove.Add(kvp.Key);
                    }
                }

                int count = keysToRemove.Count;
                if (count > 0)
                {
                    _hasChanged = true;
                }
                for (int i = 0; i < count; ++i)
                {
                    _dictionaryData.Remove(keysToRemove[i]);
                }
            }
            timer.Counter = keysToRemove.Count;
            timer.Stop();

            _timeIntervalJob.AddMetric(ClassName + "-" + nameof(Cleanup), utcNow, 0, true, timer.Counter, false, null, null, TimeIntervalMonitorDescriptionCleanup);
		}
		#endregion

		/// <summary>
		/// Maps check names, case-insensitively, to the application port and monitor query used to
		/// build a support link. Checks not listed here get a null support_url.
		/// </summary>
		private static IReadOnlyDictionary<string, SupportUrlMapping> SupportUrlMappings = new Dictionary<string, SupportUrlMapping>(StringComparer.OrdinalIgnoreCase)
		{
			["PartitionHighPriorityMergeHeartbeat"] = new SupportUrlMapping(ApplicationPorts.PartitionUpdaterService, "partition-manager", parametersBuilder: BuildPartitionHighPriorityMergeParameters),
			["kafka-success-rate"] = new SupportUrlMapping(ApplicationPorts.PartitionUpdaterService, "kafka-uploader-processor"),
			["LogAccumulatorDelayedReadFromLogServer"] = new SupportUrlMapping(ApplicationPorts.LogAccumulatorService, "log-accumulate"),
			["LogAccumulatorIsAccumulatingHeartbeat"] = new SupportUrlMapping(ApplicationPorts.LogAccumulatorService, "log-accumulate"),
			["FileCopyQueueInaccessibleMachineCheck"] = new SupportUrlMapping(ApplicationPorts.FeederService, "file-copy-queue"),
			["ScheduleServerSync"] = new SupportUrlMapping(ApplicationPorts.ScheduleServer, "synchronizer"),
			["CaptureServerObjectStorageUploadQueueUtilization"] = new SupportUrlMapping(ApplicationPorts.CaptureServer, "object-storage-upload-queue"),
			["PartitionToSchedulerInstantTestCheck"] = new SupportUrlMapping(ApplicationPorts.PartitionUpdaterService, "application-check-job", parametersBuilder: BuildPartitionToSchedulerInstantTestParameters),
		};

		/// <summary>
		/// A builder, when present, replaces the static Parameters. None of the entries above
		/// supply static Parameters, so mappings without a builder pass null.
		/// </summary>
		private readonly struct SupportUrlMapping
		{
			public SupportUrlMapping(Tuple<string, int?> app, string monitorQuery, IEnumerable<KeyValuePair<string, string>> parameters = null, Func<ApplicationCheckBreakdown, IEnumerable<KeyValuePair<string, string>>> parametersBuilder = null)
			{
				App = app;
				MonitorQuery = monitorQuery;
				Parameters = parameters;
				ParametersBuilder = parametersBuilder;
			}

			public Tuple<string, int?> App { get; }
			public string MonitorQuery { get; }
			public IEnumerable<KeyValuePair<string, string>> Parameters { get; }
			public Func<ApplicationCheckBreakdown, IEnumerable<KeyValuePair<string, string>>> ParametersBuilder { get; }
		}

		/// <summary>
		/// A missing partition, or one with Id 0, yields null, which makes GetSupportUrl return no
		/// link.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, string>> BuildPartitionHighPriorityMergeParameters(ApplicationCheckBreakdown checkBreakdown)
		{
			FeederPartition partition = FeederPartitionJob.Instance?.LookupFirstMatchingPartitionOnCurrentMachine();
			if (partition == null || partition.Id == 0)
			{
				return null;
			}

			return new[]
			{
				new KeyValuePair<string, string>("partition", $"{partition.Id}"),
				new KeyValuePair<string, string>("job", "mergehigh")
			};
		}

		/// <summary>
		/// Points back to this job's own monitor page for the specific breakdown. An empty
		/// breakdown name yields null and therefore no link.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, string>> BuildPartitionToSchedulerInstantTestParameters(ApplicationCheckBreakdown checkBreakdown)
		{
			if (string.IsNullOrEmpty(checkBreakdown?.BreakdownName))
			{
				return null;
			}

			return new[]
			{
				new KeyValuePair<string, string>(MonitorCheckName, "PartitionToSchedulerInstantTestCheck"),
				new KeyValuePair<string, string>(MonitorBreakdownName, checkBreakdown.BreakdownName)
			};
		}

		/// <summary>
		/// Returns null when the check is unmapped, when the local machine or its IP is not in the
		/// feeder data, or when a parameter builder returns null. The link is built against the
		/// local machine's IP.
		/// </summary>
		private string GetSupportUrl(ApplicationCheckBreakdown checkBreakdown, string applicationName)
		{
			string checkName = checkBreakdown?.CheckName;
			if (string.IsNullOrEmpty(checkName) || !SupportUrlMappings.TryGetValue(checkName, out SupportUrlMapping supportUrlMapping))
			{
				return null;
			}

			FeederMachine feedMachine = GetMachineByName(Environment.MachineName);
			string machineIpAddress = feedMachine?.IPAddress;
			if (string.IsNullOrEmpty(machineIpAddress))
			{
				return null;
			}

			IEnumerable<KeyValuePair<string, string>> parameters = supportUrlMapping.ParametersBuilder != null
				? supportUrlMapping.ParametersBuilder(checkBreakdown)
				: supportUrlMapping.Parameters;
			if (supportUrlMapping.ParametersBuilder != null && parameters == null)
			{
				return null;
			}

			return MachineJobUtility.GetApplicationMonitoringLinkUrlFromIP(supportUrlMapping.App, supportUrlMapping.MonitorQuery, parameters, machineIpAddress);
		}

		/// <summary>
		/// Linear, case-insensitive scan of the feeder machines; the first name match wins. It
		/// returns null when the feeder machine job is absent.
		/// </summary>
		private FeederMachine GetMachineByName(string machineName)
		{
			if (string.IsNullOrEmpty(machineName))
			{
				return null;
			}

			int[] keys = _feederMachineJob?.GetDictionaryKeys();
			int count = keys?.Length ?? 0;
			for (int i = 0; i < count; ++i)
			{
				FeederMachine machine = _feederMachineJob[keys[i]];
				if (machine != null && string.Equals(machine.Name, machineName, StringComparison.OrdinalIgnoreCase))
				{
					return machine;
				}
			}

			return null;
		}

	}
}
