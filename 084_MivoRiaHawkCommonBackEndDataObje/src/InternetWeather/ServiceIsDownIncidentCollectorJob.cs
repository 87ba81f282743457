/*
 * Pulls recent incidents from the IsDown incidents API on a schedule and writes them to a DbBulk
 * file, which is passed on for upsert into the database. DoWork calls CollectIsDownIncidents,
 * which opens the file and asks FetchAllRecentIsDownIncidentsAsync for incidents since the
 * _lastRun checkpoint. It writes each incident that parsed, then closes the file, keeping it only
 * if at least one incident was written. Fetching reads the JSON over HTTP or from a test file, and
 * ProcessResponse with FromJson maps each item to ServiceIsDownIncidentData through the YOLO
 * helpers. The shared HttpClient and its Authorization header, the base URL, the run frequency and
 * the initial look-back are static; the callbacks registered in AddParameters set them, and the
 * single instance created by Init reads them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather
{
	/// <summary>
	/// Fetches recent service incidents from the IsDown API
	/// And store them on the DbBulk directory to have them upserted into the database.
	/// </summary>
	public class ServiceIsDownIncidentCollectorJob : Job
	{
		/// <summary>
		/// Passed to SingletonAlreadyInitializedException when Init is called a second time.
		/// </summary>
		public const string ClassName = "ServiceIsDownIncidentCollectorJob";
		public const string MonitorNameFixed = "service-isdown-incident-collector";

		private static readonly string ParameterIsDownIncidentsRequestTimeoutSecDescription = "Specifies the timeout for requests made to the isDown server";
		/// <summary>
		/// The first value is the default read through DefaultInt, here 15 seconds, which also sets
		/// _client.Timeout before any configuration arrives.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterIsDownIncidentsRequestTimeoutSecLimits = new ConfigParameterIntegerLimits(15, 5, 300);
		private static readonly string ParameterIsDownIncidentsInitialPullDaysBackDescription = "Specifies the # of days to go back when fetching incidents at startup";
		/// <summary>
		/// Default of 60 days through DefaultInt; the same setting also caps how far behind the
		/// checkpoint may fall in CollectIsDownIncidents.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterIsDownIncidentsInitialPullDaysBackLimits = new ConfigParameterIntegerLimits(60, 7, 365);
		private static readonly string ParameterIsDownIncidentsCollectorJobRunFrequencySecDescription = "This sets the run frequency of the job in seconds";
		private static readonly ConfigParameterIntegerLimits ParameterIsDownIncidentsCollectorJobRunFrequencySecLimits = new ConfigParameterIntegerLimits(RunFrequencySecDefault, 60, int.MaxValue);
		private static readonly string ParameterIsDownBaseUrlDescription = "Specifies the base Url for requests made to the isDown server";
		private static readonly string ParameterIsDownBaseUrlDefault = "https://isdown.app/api/v2/incidents";
		/// <summary>
		/// Static with a private setter so the configuration callback can replace it;
		/// GetIsDownEndpoint appends the from query to it.
		/// </summary>
		public static string IsDownBaseUrl { get; private set; } = ParameterIsDownBaseUrlDefault;

		private static readonly string ParameterIsDownApiTokenDescription = "Specifies the API authorization token for IsDown service";
		private static readonly string ParameterIsDownApiTokenDefault = "<ISDOWN_API_TOKEN>";

		/// <summary>
		/// Orders tuples by their updatedAt part alone, so two tuples with equal updatedAt compare
		/// as equal whatever their other fields hold.
		/// </summary>
		private static readonly IComparer<(DateTime updatedAt, DateTime ResolvedAt, int IcidentId)> OrderComparator = Comparer<(DateTime updatedAt, DateTime ResolvedAt, int IcidentId)>.Create((x, y) => x.updatedAt.CompareTo(y.updatedAt));
		private static object _lockInstance = new object();

		/// <summary>
		/// Checkpoint sent as the from parameter; MinValue means no run has happened yet, and
		/// DoWork replaces it before the first fetch.
		/// </summary>
		private DateTime _lastRun = DateTime.MinValue;
		/// <summary>
		/// Time of the last run that wrote at least one incident; the DbBulk metrics are stamped
		/// with it, so a failing run reports the previous success time, or MinValue before any
		/// success.
		/// </summary>
		private DateTime _lastSuccesfulWriteUtc = DateTime.MinValue;
		private Dictionary<(DateTime updatedAt, short IncidentStatusId), List<(DateTime, DateTime, int)>> _internetServiceIncidentLookup = new Dictionary<(DateTime updatedAt, short IncidentStatusId), List<(DateTime, DateTime, int)>>();

		/// <summary>
		/// Set once by Init; the run-frequency callback uses it to apply a new value to the running
		/// job.
		/// </summary>
		public static ServiceIsDownIncidentCollectorJob Instance { get; private set; }

		/// <summary>
		/// When a path is set, FetchRecentIsDownIncidentsAsync reads the JSON from that file and
		/// sends no HTTP request.
		/// </summary>
		public string UnitTestCollectIncidentsFromFile { get; internal set; }

		private const string TimeIntervalDbBulkDescription = "This is the number of incidents sent to DbBulk to upsert.";
		private const string TimeIntervalProcessFailedDescription = "This is the number of incidents that could not be processed.";
		/// <summary>
		/// Static copies of configured values, so an instance built after configuration picks them
		/// up in its constructor.
		/// </summary>
		private static int _runFreqSec = RunFrequencySecDefault;
		private static string _apiTokenDefault = ParameterIsDownApiTokenDefault;

		private const string ParameterIsDownIncidentsRequestTimeoutSec = "IsDownIncidentsRequestRequestTimeoutSec";
		private const string ParameterIsDownIncidentsInitialPullDaysBack = "IsDownIncidentsInitialPullDaysBack";
		private const int RunFrequencySecDefault = 300;
		private const string ParameterIsDownIncidentsCollectorJobRunFrequencySec = "IsDownIncidentsCollectorJobRunFrequencySec";
		private const string ParameterIsDownBaseUrl = "IsDownBaseUrl";
		private const string ParameterIsDownApiToken = "IsDownApiToken";
		private const string AuthorizationHeaderName = "Authorization";
		private const string TimeIntervalLoggerRequestExceptionDescription = "This is the number of failed requests to isDown service.";
		private const string TimeIntervalLoggerResponseSpanDescription = "This is the time span of requests to isDown service.";
		private const string IsDownJsonResponseRootElement = "data";
		private const string HtmlLineBreak = "<br/>";

		private static TimeIntervalMetricJob _timeIntervalMetricJob;

		private const int MaxRetriesIfOtherJobsNotReady = 5;
		private const int SecondsBetweenRetries = 30;
		private const int ResolveIncidentAutomaticallyAfterDays = 7;

		private const string KeyResolved = "resolved";
		private const string KeyCreatedAt = "created_at";
		private const string KeyResolvedAt = "resolved_at";
		private const string KeyUpdatedAt = "updated_at";
		private const string KeyServiceName = "service";
		private const string KeyUserGenerated = "user_generated";
		private const string KeyComponents = "components";
		private const string KeyServiceStatusUrl = "service_status_url";
		private const string KeyIsDownUrl = "isdown_url";
		private const string KeyId = "id";
		private const string KeyType = "type";
		private const string KeyAttributes = "attributes";

		private const string KeyUrl = "url";
		private const string KeyTitle = "title";
		private const string KeyDescription = "description";
		private const string KeyStatus = "status";

		private const string IsDownDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffK";

		/// <summary>
		/// A single client serves every run; configuration callbacks change its timeout and default
		/// Authorization header in place, so a change affects all later requests.
		/// </summary>
		private static HttpClient _client = new HttpClient
		{
			Timeout = TimeSpan.FromSeconds(ParameterIsDownIncidentsRequestTimeoutSecLimits.DefaultInt)
		};

		private static int _initialPullDaysBack = ParameterIsDownIncidentsInitialPullDaysBackLimits.DefaultInt;
		/// <summary>
		/// Copies the stored run frequency and reapplies the stored token; because the header is
		/// removed before it is added, repeating this leaves a single Authorization header.
		/// </summary>
		public ServiceIsDownIncidentCollectorJob()
		{
			RunFrequencySec = _runFreqSec;

			UpdateAuthorizationHeader(_apiTokenDefault);
		}

		/// <summary>
		/// The metric job may be null, and every AddMetric call uses ?., so metrics are simply
		/// skipped in that case.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
		}

		/// <summary>
		/// On the first run the checkpoint becomes now minus _initialPullDaysBack days, so with the
		/// default the first request asks for 60 days of incidents. Later runs start from the
		/// stored checkpoint. The result of CollectIsDownIncidents is ignored and true is returned.
		/// </summary>
		public override bool DoWork()
		{
			var timestamp = DateTime.UtcNow;

			if (_lastRun == DateTime.MinValue)
			{
				_lastRun = timestamp.AddDays(-_initialPullDaysBack);
				CollectIsDownIncidents(timestamp);
			}
			else
			{
				CollectIsDownIncidents(timestamp);
			}

			return true;
		}

		/// <summary>
		/// The lock makes the null check and the creation one step, so two concurrent callers
		/// cannot both create an instance; the second call throws.
		/// </summary>
		public static ServiceIsDownIncidentCollectorJob Init()
		{
			lock (_lockInstance)
			{
				if (Instance == null)
					Instance = new ServiceIsDownIncidentCollectorJob();
				else
					throw new SingletonAlreadyInitializedException(ClassName);
			}

			return Instance;
		}

		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// Stores the value for instances created later and, when it is positive and an
			// instance exists, applies it at once.
			parameters.Add(new IntConfigParameter(ParameterIsDownIncidentsCollectorJobRunFrequencySec, ParameterIsDownIncidentsCollectorJobRunFrequencySecDescription, ParameterIsDownIncidentsCollectorJobRunFrequencySecLimits, val =>
			{
				_runFreqSec = val;

				if (val > 0 && Instance != null)
				{
					Instance.RunFrequencySec = val;
				}
			}));

			parameters.Add(new IntConfigParameter(ParameterIsDownIncidentsRequestTimeoutSec, ParameterIsDownIncidentsRequestTimeoutSecDescription, ParameterIsDownIncidentsRequestTimeoutSecLimits, val => _client.Timeout = TimeSpan.FromSeconds(val)));

			parameters.Add(new IntConfigParameter(ParameterIsDownIncidentsInitialPullDaysBack, ParameterIsDownIncidentsInitialPullDaysBackDescription, ParameterIsDownIncidentsInitialPullDaysBackLimits, val => _initialPullDaysBack = val));

			parameters.Add(new StringConfigParameter(ParameterIsDownBaseUrl, ParameterIsDownBaseUrlDescription, ParameterIsDownBaseUrlDefault, val => IsDownBaseUrl = val));

			parameters.Add(new StringConfigParameter(ParameterIsDownApiToken, ParameterIsDownApiTokenDescription, ParameterIsDownApiTokenDefault, val => UpdateAuthorizationHeader(val)));
		}

		/// <summary>
		/// A null or empty token is ignored and the previous header stays. Adding to
		/// DefaultRequestHeaders appends a value, so the old header is removed first.
		/// </summary>
		private static void UpdateAuthorizationHeader(string x)
		{
			if (!string.IsNullOrEmpty(x))
			{
				_apiTokenDefault = x;
				_client.DefaultRequestHeaders.Remove(AuthorizationHeaderName);
				_client.DefaultRequestHeaders.Add(AuthorizationHeaderName, $"Bearer {x}");
			}
		}

		/// <summary>
		/// Returns true only when at least one incident was written. A null list returns from
		/// inside the try; the finally block still closes the file, but the logger timer and the
		/// metrics below are skipped for that run.
		/// </summary>
		private bool CollectIsDownIncidents(DateTime utcNow)
		{
			int countSuccess = 0;
			int countFail = 0;
			var loggerTimer = new LoggerTimer(Log);

			ICollection<ServiceIsDownIncidentData> list = null;

			var file = new ServiceIsDownIncidentFile();
			try
			{
				file.OpenWrite(utcNow);

				if (file.IsOpenWriting)
				{
					// Fetch new records
					list = FetchAllRecentIsDownIncidentsAsync(_lastRun, utcNow).Result;
					// Null covers a failed or invalid response as well as an empty data array,
					// because ProcessResponse returns null for either.
					if (list == null)
					{
						return false;
					}

					// Null entries are items that FromJson could not parse or rejected because of
					// their dates; they are only counted.
					foreach (var incident in list)
					{
						if (incident != null)
						{
							file.WriteData(incident);
							countSuccess++;
						}
						else
						{
							countFail++;
						}
					}
				}

				// The checkpoint moves to utcNow even if every item was null, so the next request
				// starts from this run's time.
				if (file.IsOpenWriting)
					_lastRun = utcNow;
			}
			catch (Exception e)
			{
				// Any exception discards the counts: successes drop to 0, so the finally block
				// closes the file as failed and drops what was written, and every fetched item is
				// reported as failed.
				Log?.From()?.Error(e, $"Could not write 'service_isdown_incident' DbBulk file");
				countSuccess = 0;
				countFail = list?.Count ?? 0;
			}
			finally
			{
				if (_lastRun != utcNow)
				{
					// A failed or empty run leaves _lastRun unchanged so the next run retries from
					// the same checkpoint. Once that gap exceeds _initialPullDaysBack whole days
					// (60 by default), the checkpoint is moved to one day before now so the
					// request window stops growing. For example, a checkpoint 61 days old becomes
					// utcNow minus 1 day.
					if ((utcNow - _lastRun).Days > _initialPullDaysBack)
					{
						_lastRun = utcNow.AddDays(-1);
					}
				}

				// Only close as success if we have records. Otherwise, delete the file without sending to database.
				DbBulkUtility.CloseDbBulkFile(file, countSuccess > 0);
			}

			var ret = countSuccess > 0;

			if (ret)
				_lastSuccesfulWriteUtc = utcNow;

			loggerTimer.Suffix = $"count_incidents_success={countSuccess}, count_incidents_failed={countFail}";
			loggerTimer.Stop();

			// The failed-incidents metric is added only when some item failed.
			_timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-dbbulk-write", _lastSuccesfulWriteUtc, 0, ret, countSuccess, false, null, null, description: TimeIntervalDbBulkDescription);
			if (countFail > 0) _timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-failed-incidents", _lastSuccesfulWriteUtc, 0, true, countFail, false, null, null, description: TimeIntervalProcessFailedDescription);

			return ret;
		}


		/// <summary>
		/// A null result from the fetch passes through ProcessResponse unchanged as null.
		/// </summary>
		private async Task<ICollection<ServiceIsDownIncidentData>> FetchAllRecentIsDownIncidentsAsync(DateTime checkpoint, DateTime utcNow)
		{
			var response = await FetchRecentIsDownIncidentsAsync(IsDownBaseUrl, checkpoint, Log);

			var list = ProcessResponse(utcNow, response);

			return list;
		}

		/// <summary>
		/// Produces one entry per input item, in order, and keeps null entries so the caller can
		/// count failures.
		/// </summary>
		private ICollection<ServiceIsDownIncidentData> ProcessResponse(DateTime utcNow, ICollection<JsonObject> response)
		{
			if (response == null || response.Count == 0)
			{
				return null;
			}

			IList<ServiceIsDownIncidentData> dataList = new List<ServiceIsDownIncidentData>();

			foreach (var incident in response)
			{
				dataList.Add(FromJson(utcNow, incident));
			}

			return dataList;
		}

		/// <summary>
		/// Expects id and type at the top level and the other fields inside an attributes object. A
		/// missing key, a non-numeric id, a badly formatted date or a non-dictionary node throws,
		/// which yields null unless throwException is set. An unknown type or status string leaves
		/// the enum at its default, because TryParse sets it to default on failure and its result
		/// is ignored.
		/// </summary>
		private ServiceIsDownIncidentData FromJson(DateTime utcNow, JsonObject json, bool throwException = false)
		{
			try
			{
				if (json == null || !json.IsDictionary) throw new InvalidDataException("null or missing dictionary");

				var dict = json.DictionaryObject;

				// The id goes through YOLO, so the key is required and HTML-encoded before
				// int.Parse; digits pass through unchanged.
				var id = int.Parse(YOLO(dict, KeyId));

				string type = YOLO(dict, KeyType);
				var incidentTypeId = default(AvailableIsDownIncidentType);
				if (type != null) Enum.TryParse<AvailableIsDownIncidentType>(type, ignoreCase: true, out incidentTypeId);

				if (!dict.TryGetValue(KeyAttributes, out json) || !json.IsDictionary) throw new InvalidDataException("missing/invalid attributes");
				dict = json.DictionaryObject;

				var url = YOLO(dict, KeyUrl);
				var title = YOLO(dict, KeyTitle);
				var description = YOLO(dict, KeyDescription);
				var status = YOLO(dict, KeyStatus);
				var incidentStatusId = default(AvailableIsDownIncidentStatus);
				if (status != null) Enum.TryParse<AvailableIsDownIncidentStatus>(status, ignoreCase: true, out incidentStatusId);
				bool isResolved = YOLOP(dict, KeyResolved);
				// A null created_at or updated_at string becomes MinValue, which IsDateValid then
				// rejects, so the incident becomes null.
				var createdAt = YOLODT(dict, KeyCreatedAt) ?? default;
				var mayBeResolvedAt = YOLODT(dict, KeyResolvedAt);
				var updatedAt = YOLODT(dict, KeyUpdatedAt) ?? default;

				// Accepts dates from one year before utcNow up to one month after it. An
				// updated_at 13 months old, or 2 months ahead, makes the incident null. A
				// resolved_at that is not set passes because notSetIsOk is true.
				var minAllowedDateTime = utcNow.AddYears(-1);
				var maxAllowedDateTime = utcNow.AddMonths(1);
				if (!IsDateValid(createdAt, minAllowedDateTime, maxAllowedDateTime) ||
					!IsDateValid(mayBeResolvedAt.GetValueOrDefault(), minAllowedDateTime, maxAllowedDateTime, true) ||
					!IsDateValid(updatedAt, minAllowedDateTime, maxAllowedDateTime)
					)
				{
					return null;
				}

				var serviceName = YOLO(dict, KeyServiceName);
				bool isUserGenerated = YOLOP(dict, KeyUserGenerated);

				if (!dict.TryGetValue(KeyComponents, out json) || !json.IsArray) throw new InvalidDataException("missing/invalid components");
				// Component names are joined with a backslash and a comma, so ["API","Web"]
				// becomes API\,Web; unlike YOLO values, they are not HTML-encoded.
				string[] componentsAffected = json.ArrayObject.Select((j) => j.StringObject).ToArray();
				string components = string.Join("\\,", componentsAffected);

				var isDownUrl = YOLO(dict, KeyIsDownUrl);
				// This key is optional: YOLOO leaves the value null when it is absent, and its
				// return value is ignored.
				YOLOO(dict, KeyServiceStatusUrl, out string serviceStatusUrl);

				// A service "Mail" with id 42 and no title gets "Mail - Incident 42"; the service
				// name is already HTML-encoded.
				if (string.IsNullOrEmpty(title))
					title = $"{serviceName} - Incident {id}";

				return new ServiceIsDownIncidentData
				{
					IncidentId = id,
					IncidentTypeId = (byte)incidentTypeId,
					Url = url,
					Title = title,
					Description = description,
					IncidentStatusId = (byte)incidentStatusId,
					IsResolved = isResolved,
					CreatedAt = createdAt,
					UpdatedAt = updatedAt,
					ResolvedAt = mayBeResolvedAt,
					ServiceName = serviceName,
					IsUserGenerated = isUserGenerated,
					ComponentsAffected = components,
					IsDownUrl = isDownUrl,
					ServiceStatusUrl = serviceStatusUrl
				};
			}
			catch (Exception)
			{
				if (throwException) throw;
			}

			return null;
		}

		/// <summary>
		/// MinValue counts as not set and returns notSetIsOk; any other date must fall within both
		/// bounds, inclusive.
		/// </summary>
		public static bool IsDateValid(DateTime dateTime, DateTime minAllowedDateTime, DateTime maxAllowedDateTime, bool notSetIsOk = false)
		{
			if (dateTime == DateTime.MinValue) return notSetIsOk;

			return dateTime >= minAllowedDateTime && dateTime <= maxAllowedDateTime;
		}

		/// <summary>
		/// Returns the items of the root data array, or null on any error. Errors are logged and
		/// counted in the request-exception metric, while the response-span metric in milliseconds
		/// is added only on success. Both metrics are stamped with startUtc, taken before the
		/// request.
		/// </summary>
		private async Task<ICollection<JsonObject>> FetchRecentIsDownIncidentsAsync(string isDownBaseUrl, DateTime checkpoint, ILogger log)
		{
			IList<JsonObject> ret = null;

			var startUtc = DateTime.UtcNow;

			string url = GetIsDownEndpoint(isDownBaseUrl, checkpoint);

			try
			{
				var logContext = new LoggerTimer(log);

				Stream stream = null;

				if (UnitTestCollectIncidentsFromFile == null)
				{
					var message = await _client.GetAsync(url);
					stream = await message.Content.ReadAsStreamAsync();
				}

				logContext.Suffix = $"{"url = "}{url}";

				using (var reader = UnitTestCollectIncidentsFromFile == null ? new StreamReader(stream) : new StreamReader(new FileStream(UnitTestCollectIncidentsFromFile, FileMode.Open)))
				{
					var jsonString = await reader.ReadToEndAsync();

					// An empty body is treated as an error and ends in the catch below.
					if (string.IsNullOrEmpty(jsonString))
					{
						throw new ArgumentException("response empty");
					}

					var json = new JsonObject();

					json.Parse(jsonString);

					var rootDict = json.DictionaryObject;

					if (rootDict == null) throw new InvalidDataException("invalid response");

					// The root must be an object holding a data array; anything else throws and
					// the method returns null.
					if (rootDict.TryGetValue(IsDownJsonResponseRootElement, out var info) && info.IsArray)
					{
						ret = info.ArrayObject;
					}
					else throw new InvalidDataException("invalid response no array");
				}

				logContext.Stop();

				var requestSpan = logContext.Span.TotalMilliseconds;

				// Metric
				_timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-isdown-response-span", startUtc, 1, true, (long)requestSpan, false, null, null, description: TimeIntervalLoggerResponseSpanDescription);
			}
			catch (Exception ex)
			{
				log?.Exception(ex, LoggerOptions.None, LoggerLevel.Error, ex.Message ?? "");

				// Metric
				_timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-isdown-request-exception", startUtc, 1, true, 0, false, null, null, description: TimeIntervalLoggerRequestExceptionDescription);
			}

			return ret;
		}

		/// <summary>
		/// A non-default checkpoint appends ?from= with the ISO string from DateTimeUtility; a
		/// default checkpoint returns the base URL alone.
		/// </summary>
		private static string GetIsDownEndpoint(string baseUrl, DateTime checkpoint)
		{
			var ret = baseUrl;

			if (checkpoint != default)
			{
				ret += $"?from={DateTimeUtility.GetString(checkpoint, DateTimeUtility.Format.ISO)}";
			}

			return ret;
		}

		/// <summary>
		/// The key is required because YOLO throws if it is absent; a null string returns null.
		/// ParseExact needs exactly three fractional digits, and an empty string also fails, so
		/// FromJson returns null for that incident. AssumeUniversal reads a value without an offset
		/// as UTC.
		/// </summary>
		internal static DateTime? YOLODT(IDictionary<string, JsonObject> dict, string key)
		{
			var ret = YOLO(dict, key);
			if (ret == null) return default;

			// Parsing is exact and uses the invariant culture. The result is converted to UTC
			// using the offset the K part held.
			var dt = DateTime.ParseExact(ret, IsDownDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
		}

		/// <summary>
		/// The key is required. The value is HTML-encoded first and each CRLF is then turned into
		/// &lt;br/&gt;, so the inserted tag is not escaped: "a&lt;b\r\nc" becomes
		/// "a&amp;lt;b&lt;br/&gt;c". A lone \n is left as it is.
		/// </summary>
		internal static string YOLO(IDictionary<string, JsonObject> dict, string key)
		{
			var ret = YOLORequire(dict, key).StringObject;

			if (!string.IsNullOrEmpty(ret))
				ret = HttpUtility.HtmlEncode(ret).Replace("\r\n", HtmlLineBreak);

			return ret;
		}

		/// <summary>
		/// Optional form of YOLO: returns false with a null value when the key is absent, and true
		/// whenever it is present, even if its string is null.
		/// </summary>
		internal static bool YOLOO(IDictionary<string, JsonObject> dict, string key, out string value)
		{
			value = null;

			if (!dict.TryGetValue(key, out var json))
				return false;

			value = json.StringObject;

			if (!string.IsNullOrEmpty(value))
				value = HttpUtility.HtmlEncode(value).Replace("\r\n", HtmlLineBreak);

			return true;
		}

		/// <summary>
		/// The key is required; the result is the node's BooleanObject.
		/// </summary>
		internal static bool YOLOP(IDictionary<string, JsonObject> dict, string key)
		{
			return YOLORequire(dict, key).BooleanObject;
		}

		/// <summary>
		/// Throws InvalidDataException naming the key; in FromJson this aborts the whole item,
		/// which then becomes null.
		/// </summary>
		internal static JsonObject YOLORequire(IDictionary<string, JsonObject> dict, string key)
		{
			if (!dict.TryGetValue(key, out var json)) throw new InvalidDataException($"missing {key}");

			return json;
		}
	}
}
