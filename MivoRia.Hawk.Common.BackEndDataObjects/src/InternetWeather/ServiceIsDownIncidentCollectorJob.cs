/*
 * Periodically pulls incident reports from the IsDown incidents API and writes them to a DbBulk
 * file for upsert. Each DoWork run calls CollectIsDownIncidents, which opens the bulk file,
 * fetches the JSON "data" array since the _lastRun checkpoint and converts each element through
 * FromJson. It then writes every non-null result to the file. The checkpoint advances only when a
 * non-empty response was processed while the file was open, so failed or empty pulls are retried
 * from the same point. Static configuration callbacks set the run frequency, request timeout,
 * look-back days, base URL and bearer token, and counts and response times are reported to
 * TimeIntervalMetricJob.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather
{
    public class ServiceIsDownIncidentCollectorJob : Job
    {
        #region configuration parameters

        public const string ClassName = "ServiceIsDownIncidentCollectorJob";

        public const string MonitorNameFixed = "service-isdown-incident-collector";

        private const string TimeIntervalDbBulkDescription = "This is the number of incidents sent to DbBulk to upsert.";

        private const string TimeIntervalProcessFailedDescription = "This is the number of incidents that could not be processed.";


        private static readonly string ParameterIsDownIncidentsRequestTimeoutSecDescription = "Specifies the timeout for requests made to the isDown server";

        /// <summary>
        /// Bounds for the request timeout of the shared HttpClient; its DefaultInt also seeds the
        /// initial timeout of _client before any configuration is applied.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterIsDownIncidentsRequestTimeoutSecLimits = new ConfigParameterIntegerLimits(15, 5, 300);

        private const string ParameterIsDownIncidentsRequestTimeoutSec = "IsDownIncidentsRequestRequestTimeoutSec";



        private static readonly string ParameterIsDownIncidentsInitialPullDaysBackDescription = "Specifies the # of days to go back when fetching incidents at startup";

        /// <summary>
        /// DefaultInt seeds _initialPullDaysBack, which sets both the first run's look-back and how
        /// far the checkpoint may lag before CollectIsDownIncidents pulls it forward.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterIsDownIncidentsInitialPullDaysBackLimits = new ConfigParameterIntegerLimits(60, 7, 365);

        private const string ParameterIsDownIncidentsInitialPullDaysBack = "IsDownIncidentsInitialPullDaysBack";

        private const int RunFrequencySecDefault = 300;    // run frequency in seconds

        private static readonly string ParameterIsDownIncidentsCollectorJobRunFrequencySecDescription = "This sets the run frequency of the job in seconds";

        /// <summary>
        /// With the default of 300 seconds the job runs every five minutes; the callback in
        /// AddParameters pushes new values into the live Instance.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterIsDownIncidentsCollectorJobRunFrequencySecLimits = new ConfigParameterIntegerLimits(RunFrequencySecDefault, 60, int.MaxValue);

        private const string ParameterIsDownIncidentsCollectorJobRunFrequencySec = "IsDownIncidentsCollectorJobRunFrequencySec";


        private static readonly string ParameterIsDownBaseUrlDescription = "Specifies the base Url for requests made to the isDown server";

        /// <summary>
        /// GetIsDownEndpoint appends "?from=..." straight onto this value, so the configured base
        /// URL is expected to carry no query string of its own.
        /// </summary>
        private static readonly string ParameterIsDownBaseUrlDefault = "https://isdown.app/api/v2/incidents";

        private const string ParameterIsDownBaseUrl = "IsDownBaseUrl";

        private static readonly string ParameterIsDownApiTokenDescription = "Specifies the API authorization token for IsDown service";

        private static readonly string ParameterIsDownApiTokenDefault = "YOUR_ISDOWN_API_TOKEN";

        private const string ParameterIsDownApiToken = "IsDownApiToken";

        private static readonly IComparer<ValueTuple<DateTime, DateTime, int>> OrderComparator =
            Comparer<ValueTuple<DateTime, DateTime, int>>.Create((x, y) => x.Item1.CompareTo(y.Item1));

        private const string AuthorizationHeaderName = "Authorization";

        private const string TimeIntervalLoggerRequestExceptionDescription = "This is the number of failed requests to isDown service.";
        private const string TimeIntervalLoggerResponseSpanDescription = "This is the time span of requests to isDown service.";

        /// <summary>
        /// Top-level JSON member that must hold the incident array; a response without it as an
        /// array is treated as a failed fetch.
        /// </summary>
        private const string IsDownJsonResponseRootElement = "data";
        private const string HtmlLineBreak = "<br/>";

        private const int MaxRetriesIfOtherJobsNotReady = 5;
        private const int SecondsBetweenRetries = 30;
        private const int ResolveIncidentAutomaticallyAfterDays = 7;

        // various JSON attribute names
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
        /// <summary>
        /// Exact-match format: three fractional digits and a zone suffix are required, and text of
        /// any other shape makes ParseExact throw, which drops that incident.
        /// </summary>
        private const string IsDownDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffK";

        public static ServiceIsDownIncidentCollectorJob Instance { get; private set; }

        /// <summary>
        /// Guards Init so that only one singleton instance can be created even under concurrent
        /// calls.
        /// </summary>
        private static object _lockInstance = new();

        /// <summary>
        /// Holds the last configured run frequency so that an instance created after configuration
        /// starts with it.
        /// </summary>
        private static int _runFreqSec = RunFrequencySecDefault;

        /// <summary>
        /// Last non-empty token passed to UpdateAuthorizationHeader; the constructor reapplies it
        /// to the shared client.
        /// </summary>
        private static string _apiTokenDefault = ParameterIsDownApiTokenDefault;

        public static string IsDownBaseUrl { get; private set; } = ParameterIsDownBaseUrlDefault;

        /// <summary>
        /// When set, FetchRecentIsDownIncidentsAsync reads the response body from this file path
        /// instead of making an HTTP request.
        /// </summary>
        public string UnitTestCollectIncidentsFromFile { get; internal set; } = null;

        /// <summary>
        /// Static and shared by all instances; the timeout and token callbacks mutate it in place.
        /// </summary>
        private static HttpClient _client = new()
        {
            Timeout = TimeSpan.FromSeconds(ParameterIsDownIncidentsRequestTimeoutSecLimits.DefaultInt)
        };


        private static int _initialPullDaysBack = ParameterIsDownIncidentsInitialPullDaysBackLimits.DefaultInt;

        /// <summary>
        ///     Add configuration parameters, as well as binding them to their respective actions.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // rate at which the incidents are pulled
            parameters.Add(new IntConfigParameter(ParameterIsDownIncidentsCollectorJobRunFrequencySec, ParameterIsDownIncidentsCollectorJobRunFrequencySecDescription, ParameterIsDownIncidentsCollectorJobRunFrequencySecLimits, v => { _runFreqSec = v; if (v > 0 && Instance != null) Instance.RunFrequencySec = v; return; }));

            // Changes the timeout of the static client used by every fetch.
            parameters.Add(new IntConfigParameter(ParameterIsDownIncidentsRequestTimeoutSec, ParameterIsDownIncidentsRequestTimeoutSecDescription, ParameterIsDownIncidentsRequestTimeoutSecLimits, v => _client.Timeout = TimeSpan.FromSeconds(v)));

            // Read by DoWork only on the first run, and by the catch-up check in
            // CollectIsDownIncidents on every run.
            parameters.Add(new IntConfigParameter(ParameterIsDownIncidentsInitialPullDaysBack, ParameterIsDownIncidentsInitialPullDaysBackDescription, ParameterIsDownIncidentsInitialPullDaysBackLimits, v => _initialPullDaysBack = v));
            
            // The URL is read on each fetch, so a change takes effect from the next run.
            parameters.Add(new StringConfigParameter(ParameterIsDownBaseUrl, ParameterIsDownBaseUrlDescription, ParameterIsDownBaseUrlDefault, u => IsDownBaseUrl = u));

            // Empty values are ignored by UpdateAuthorizationHeader, leaving any existing header
            // in place.
            parameters.Add(new StringConfigParameter(ParameterIsDownApiToken, ParameterIsDownApiTokenDescription, ParameterIsDownApiTokenDefault, x => UpdateAuthorizationHeader(x)));
        }

        /// <summary>
        /// Removing before adding keeps a single Authorization header, so repeated calls replace
        /// the previous bearer token instead of adding to it.
        /// </summary>
        private static void UpdateAuthorizationHeader(string x)
        {
            if (!string.IsNullOrEmpty(x))
            {
                _apiTokenDefault = x;

                _client.DefaultRequestHeaders.Remove(AuthorizationHeaderName);
                _client.DefaultRequestHeaders.Add(AuthorizationHeaderName, "Bearer " + x);
            }
        }

        #endregion

        /// <summary>
        /// Applies the run frequency and token configured before construction, since the config
        /// callbacks may already have fired.
        /// </summary>
        public ServiceIsDownIncidentCollectorJob()
        {
            RunFrequencySec = _runFreqSec;
            UpdateAuthorizationHeader(_apiTokenDefault);
        }

        /// <summary>
        /// Creates the singleton; a second call throws SingletonAlreadyInitializedException.
        /// Instance is what the run-frequency callback updates.
        /// </summary>
        public static ServiceIsDownIncidentCollectorJob Init()
        {
            lock (_lockInstance)
            {
                if (Instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                Instance = new ServiceIsDownIncidentCollectorJob();
            }

            return Instance;
        }

        /// <summary>
        /// Set in Initialize; every metric call uses ?. so that metrics are skipped while it is
        /// null.
        /// </summary>
        private static TimeIntervalMetricJob _timeIntervalMetricJob;
        /// <summary>
        /// Fetch checkpoint sent as the "from" filter; DateTime.MinValue means the job has not run
        /// yet.
        /// </summary>
        private DateTime _lastRun;
        /// <summary>
        /// Used as the metric timestamp; it stays DateTime.MinValue until a run writes at least one
        /// record.
        /// </summary>
        private DateTime _lastSuccesfulWriteUtc;
        private Dictionary<(DateTime, short), List<(DateTime, DateTime, int)>> _internetServiceIncidentLookup = new Dictionary<(DateTime, short), List<(DateTime, DateTime, int)>>();

        protected override void Initialize()
        {
            base.Initialize();
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
        }


        /// <summary>
        /// On the first run the checkpoint is seeded from _initialPullDaysBack, e.g. 60 days before
        /// now with the default, so the first request asks for two months of incidents. Returns
        /// true whatever the collection outcome.
        /// </summary>
        public override bool DoWork()
        {
            DateTime utcNow = DateTime.UtcNow;


            if (_lastRun == DateTime.MinValue)
            {
                _lastRun = utcNow.AddDays(-_initialPullDaysBack);
                
                CollectIsDownIncidents(utcNow);
            }
            else
            {
                CollectIsDownIncidents(utcNow);
            }

            return true;
        }



        /// <summary>
        /// Returns true only if at least one incident was written. The bulk file is always closed
        /// in finally, on every path including the early return.
        /// </summary>
        private bool CollectIsDownIncidents(DateTime utcNow)
        {
            int successRec = 0;
            int failedRec = 0;

            var timer = new LoggerTimer(Log);

            ICollection<ServiceIsDownIncidentData> data = null;

            var dbBulkFile = new ServiceIsDownIncidentFile();
            try
            {
                // If the file cannot be opened for writing, nothing is fetched, and the checkpoint
                // stays where it was for the next run.
                dbBulkFile.OpenWrite(utcNow);

                if (dbBulkFile.IsOpenWriting)
                {
                    // Blocks on the async fetch because DoWork is synchronous.
                    data = FetchAllRecentIsDownIncidentsAsync(_lastRun, utcNow).Result;

                    // Null covers request errors, invalid JSON and an empty incident array.
                    // Returning here leaves _lastRun unchanged and emits no metrics, so the next
                    // run asks from the same checkpoint again.
                    if (data == null)
                    {
                        return false;
                    }

                    foreach (var incidentData in data)
                    {
                        // Null entries are incidents that FromJson rejected (missing keys, bad
                        // values or dates out of range).
                        if (incidentData != null)
                        {
                            dbBulkFile.WriteData(incidentData);
                            successRec++;
                        }
                        else
                        {
                            failedRec++;
                        }
                    }
                }

                // Advances even if every incident failed conversion, because the response itself
                // was non-null.
                if (dbBulkFile.IsOpenWriting)
                    _lastRun = utcNow;
            }
            catch (Exception exc)
            {
                Log?.From()?.Error(exc, "Could not write 'service_isdown_incident' DbBulk file");
                successRec = 0;
                // After an exception, every fetched incident counts as failed; this is 0 if the
                // failure came before data was assigned.
                failedRec = data?.Count ?? 0;
            }
            finally
            {
                // Catch-up rule: with 60 look-back days, a checkpoint that failed to advance for a
                // further whole day gives a gap whose Days is 61, which exceeds 60, so the next
                // pull restarts from one day back and skips older incidents.
                if (_lastRun != utcNow && (utcNow - _lastRun).Days > _initialPullDaysBack)
                {
                    _lastRun = utcNow.AddDays(-1);
                }

                // Tells the close helper whether any record was written.
                DbBulkUtility.CloseDbBulkFile(dbBulkFile, successRec > 0);
            }

            var success = successRec > 0;
            if (success)
            {
                _lastSuccesfulWriteUtc = utcNow;
            }

            timer.Suffix = $"count_incidents_success={successRec}, count_incidents_failed={failedRec}";
            timer.Stop();
            // On runs that wrote nothing, this repeats the previous success time, or
            // DateTime.MinValue if no run has ever written a record.
            _timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-dbbulk-write", _lastSuccesfulWriteUtc, 0, success,
                successRec, false, null, null, TimeIntervalDbBulkDescription);

            if (failedRec > 0)
            {
                _timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-failed-incidents", _lastSuccesfulWriteUtc, 0, true,
                    failedRec, false, null, null, TimeIntervalProcessFailedDescription);
            }
            

            return successRec > 0;
        }

        /// <summary>
        /// Performs the HTTP or file fetch and then the conversion; a null from either step
        /// propagates as null.
        /// </summary>
        private async Task<ICollection<ServiceIsDownIncidentData>> FetchAllRecentIsDownIncidentsAsync(DateTime checkpoint, DateTime utcNow)
        {
            var isDownIncidentJsonObjects = await FetchRecentIsDownIncidentsAsync(IsDownBaseUrl, checkpoint, Log);
            return ProcessResponse(utcNow, isDownIncidentJsonObjects);
        }

        /// <summary>
        /// Returns null, not an empty list, for a missing or empty response; CollectIsDownIncidents
        /// treats that as "nothing to write" and keeps its checkpoint. Output has one entry per
        /// input, with null for rejects.
        /// </summary>
        private ICollection<ServiceIsDownIncidentData> ProcessResponse(DateTime utcNow, ICollection<JsonObject> response)
        {
            if (response == null || response.Count == 0)
            {
                return null;
            }

            IList<ServiceIsDownIncidentData> serviceIsDownIncidentDatas = new List<ServiceIsDownIncidentData>();

            foreach (var isDownIncidentJsonObject in response)
            {
                serviceIsDownIncidentDatas.Add(FromJson(utcNow, isDownIncidentJsonObject, false));
            }

            return serviceIsDownIncidentDatas;
        }

        /// <summary>
        /// Converts one incident: id and type at the top level, and everything else under
        /// "attributes". A missing required key or unparsable value throws, and with throwException
        /// false the catch turns that into null.
        /// </summary>
        private ServiceIsDownIncidentData FromJson(DateTime utcNow, JsonObject json, bool throwException = false)
        {
            try
            {

                if (json == null || !json.IsDictionary)
                {

                    throw new InvalidDataException("null or missing dictionary");
                }

                var dict = json.DictionaryObject;

                // The id passes through the HTML-encoded string path before int.Parse; non-numeric
                // text throws and the incident is dropped.
                var incidentId = int.Parse(ExtractString(dict,KeyId));

                var typeStr = ExtractString(dict,KeyType);

                AvailableIsDownIncidentType type = AvailableIsDownIncidentType.Ignore;
              
                // Ignore survives only when the type text is null; if TryParse fails it sets the
                // out value to the enum's default numeric value 0.
                if (typeStr != null)

                    Enum.TryParse(typeStr, true, out type);

                if (!(dict.TryGetValue(KeyAttributes, out var metricChildJson) && metricChildJson.IsDictionary))

                    throw new InvalidDataException("missing/invalid attributes");

                dict = metricChildJson.DictionaryObject;

                var url = ExtractString(dict, KeyUrl);

                var title = ExtractString(dict, KeyTitle);

                var description = ExtractString(dict, KeyDescription);

                var statusStr = ExtractString(dict, KeyStatus);

                AvailableIsDownIncidentStatus status = AvailableIsDownIncidentStatus.Ignore;

                if (statusStr != null)

                    Enum.TryParse(statusStr, true, out status);

                // ExtractBool requires the key to be present, so a missing "resolved" rejects the
                // incident.
                var isResolved = ExtractBool(dict, KeyResolved);

               // Attributes
                var createdAt = ExtractDateTime(dict, KeyCreatedAt).GetValueOrDefault();

                // Kept nullable so that an unresolved incident can store no resolution time.
                var resolvedAt = ExtractDateTime(dict, KeyResolvedAt);

                var updatedAt = ExtractDateTime(dict, KeyUpdatedAt).GetValueOrDefault();

                // Accepted window is one year back to one month ahead of the run time; e.g. an
                // incident created 13 months before utcNow returns null.
                var minAllowedDateTime = utcNow.AddYears(-1);
                var maxAllowedDateTime = utcNow.AddMonths(1);

                // Missing created_at or updated_at text becomes DateTime.MinValue and fails the
                // check; only resolved_at may be unset.
                if (!IsDateValid(createdAt, minAllowedDateTime, maxAllowedDateTime) ||
                    !IsDateValid(resolvedAt.GetValueOrDefault(), minAllowedDateTime, maxAllowedDateTime, true) ||
                    !IsDateValid(updatedAt, minAllowedDateTime, maxAllowedDateTime))
                {
                    return null;
                }


                var serviceName = ExtractString(dict, KeyServiceName);
                var userGenerated = ExtractBool(dict, KeyUserGenerated);

                if (!(dict.TryGetValue(KeyComponents, out metricChildJson) && metricChildJson.IsArray))
                {
                    throw new InvalidDataException("missing/invalid components");
                }

                // Component names are joined with a backslash-comma separator, e.g. ["API","Web"]
                // becomes "API\,Web". These strings skip the HTML encoding that ExtractString
                // applies.
                var componentsStr = metricChildJson.ArrayObject.Select(j => j.StringObject).ToArray();
                var components = string.Join("\\,", componentsStr);

                var isDownUrl = ExtractString(dict, KeyIsDownUrl);
                // Optional field: a missing service status URL leaves the value null instead of
                // rejecting the incident.
                TryGetString(dict, KeyServiceStatusUrl, out var serviceStatusUrl);

                // Fallback example: service "Mail" with id 42 gives "Mail - Incident 42", using
                // the already HTML-encoded service name.
                if (string.IsNullOrEmpty(title))
                {
                    title = $"{serviceName} - Incident {incidentId}";
                }

                var serviceIsDownIncidentData = new ServiceIsDownIncidentData
                {
                    IncidentId = incidentId,
                    IncidentTypeId = (byte)type,
                    Url = url,
                    Title = title,
                    Description = description,
                    IncidentStatusId = (byte)status,
                    IsResolved = isResolved,
                    CreatedAt = createdAt,
                    UpdatedAt = updatedAt,
                    ResolvedAt = resolvedAt,
                    ServiceName = serviceName,
                    IsUserGenerated = userGenerated,
                    ComponentsAffected = components,
                    IsDownUrl = isDownUrl,
                    ServiceStatusUrl = serviceStatusUrl
                };

                return serviceIsDownIncidentData;


            }
            catch (Exception ex)
            {
                // The exception detail is discarded on the default path; the caller only sees null
                // and counts it as failed.
                if (throwException)
                    throw;
                return null;
            }


            // AssumeUniversal plus AdjustToUniversal converts any zone offset in the text to UTC,
            // and SpecifyKind marks the result as Utc.
            DateTime? ExtractDateTime(IDictionary<string, JsonObject> dict, string key)
            {

                var dateText = ExtractString(dict,key);
                if (dateText == null) return null;
                return DateTime.SpecifyKind(
                   DateTime.ParseExact(dateText, IsDownDateTimeFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal), DateTimeKind.Utc);
            }

            // A missing key throws through ExtractJson. Non-empty text is HTML-encoded and CRLF
            // pairs become <br/>, e.g. "a<b\r\nc" becomes "a&lt;b<br/>c"; a lone "\n" is left as
            // it is.
            string ExtractString(IDictionary<string, JsonObject> dict, string key)
            {
                var value = ExtractJson(dict,key).StringObject;
                if (!string.IsNullOrEmpty(value))

                value = HttpUtility.HtmlEncode(value).Replace("\r\n", HtmlLineBreak);
                    
                return value;
                
            }

            // Same encoding as ExtractString, but a missing key returns false with a null value
            // instead of throwing.
            bool TryGetString(IDictionary<string, JsonObject> dict, string key, out string value)
            {
                value = null;

                if (!dict.TryGetValue(key, out var json))
                    return false;

                value = json.StringObject;
                if (!string.IsNullOrEmpty(value))

                value = HttpUtility.HtmlEncode(value).Replace("\r\n", HtmlLineBreak);

                return true;
            }

            bool ExtractBool(IDictionary<string, JsonObject> dict, string key)
            {
                return ExtractJson(dict, key).BooleanObject;


            }

            // Throws InvalidDataException naming the key, which FromJson's catch turns into a null
            // incident.
            JsonObject ExtractJson(IDictionary<string, JsonObject> dict, string key)
            {

                if (!(dict.TryGetValue(key, out var value)))

                    throw new InvalidDataException("missing " + key);
                return value;
            } 
        }

        /// <summary>
        /// Bounds are inclusive. DateTime.MinValue is the "not set" marker, and it passes only when
        /// notSetIsOk is true.
        /// </summary>
        public static bool IsDateValid(DateTime dateTime, DateTime minAllowedDateTime, DateTime maxAllowedDateTime, bool notSetIsOk = false)
        {
            if (dateTime == DateTime.MinValue) return notSetIsOk;

            return dateTime >= minAllowedDateTime && dateTime <= maxAllowedDateTime;
        }


        /// <summary>
        /// Returns the "data" array, or null after logging and recording a request-exception metric
        /// on any failure, including network errors, empty bodies and malformed JSON.
        /// </summary>
        private async Task<ICollection<JsonObject>> FetchRecentIsDownIncidentsAsync(string isDownBaseUrl, DateTime checkpoint, ILogger log)
        {
            
                IList<JsonObject> jsonArray = null;
                var utcNow = DateTime.UtcNow;
                var endpoint = GetIsDownEndpoint(isDownBaseUrl, checkpoint);

                try
                {
                    var timer = new LoggerTimer(log);

                    Stream stream = null;

                    // The HTTP call is made only when no test file is configured; otherwise the
                    // stream stays null and the file is read below.
                    if (UnitTestCollectIncidentsFromFile == null)
                    {

                        var resp = await _client.GetAsync(endpoint);

                        stream = await resp.Content.ReadAsStreamAsync();
                    }
                    timer.Suffix = "url = " + endpoint;

                    using (StreamReader reader = UnitTestCollectIncidentsFromFile == null ? 
                         new StreamReader(stream) : new StreamReader(new FileStream(UnitTestCollectIncidentsFromFile, FileMode.Open)))
                    {
                        var response = await reader.ReadToEndAsync();

                        // An empty body is turned into an exception so that it is logged and
                        // counted like any other request failure.
                        if (string.IsNullOrEmpty(response))
                        {
                            throw new ArgumentException("response empty");
                        }

                        var data = new JsonObject();
                        data.Parse(response, JsonObject.StringType.Dictionary, true);
                        var jsonDict = data.DictionaryObject;
                        if (jsonDict == null) { throw new InvalidDataException("invalid response"); }


                        // Only a root object whose "data" member is an array is accepted.
                        if (jsonDict.TryGetValue(IsDownJsonResponseRootElement, out var j) && j.IsArray)
                        {
                            jsonArray = j.ArrayObject;
                        }
                        else
                        {
                            throw new InvalidDataException("invalid response no array");
                        }
                    }

                    timer.Stop();

                    // Response span in milliseconds covers the request, the read and the JSON
                    // parse; it is recorded only on success.
                    var delta = timer.Span.TotalMilliseconds;
                    _timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-isdown-response-span", utcNow, 1, true,
                        (long)delta, false, null, null, TimeIntervalLoggerResponseSpanDescription);
                }
                catch (Exception e)
                {
                    // Logging without ping; jsonArray is still null here, which signals the
                    // failure to the callers.
                    log?.Exception(e, LoggerOptions.NoPing, LoggerLevel.Error, e.Message ?? "");
                    _timeIntervalMetricJob?.AddMetric("service-isdown-incident-collector-isdown-request-exception",
                        utcNow, 1, true, 0, false, null, null, TimeIntervalLoggerRequestExceptionDescription);
                }
                return jsonArray;
        }

        /// <summary>
        /// A default checkpoint produces the bare base URL with no "from" filter. DoWork seeds
        /// _lastRun before the first fetch, so calls from DoWork always carry the filter.
        /// </summary>
        private static string GetIsDownEndpoint(string baseUrl, DateTime checkpoint)
        {
            var endpoint = baseUrl;
            
            if (checkpoint != default)
            {
                endpoint += "?from=" + DateTimeUtility.GetString(checkpoint);
            }

            return endpoint;
        }
    }
}
