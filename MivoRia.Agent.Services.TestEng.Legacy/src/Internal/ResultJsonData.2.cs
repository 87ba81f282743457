/*
 * Builds the JSON attached to each synthetic test step. The JSON is a two-element array: the first
 * item holds internal diagnostic values (agent stack, version, machine name, address data and test
 * timestamps), and the second holds selected APM tracing header values from the step's page
 * metric, or null. AssignResultJsonDataToResult walks a result's chain of steps and stores
 * GetResultJsonData's output on each one. Header text is parsed into case-insensitive dictionaries
 * through the SafeToDictionary extension, where a duplicate key keeps its last value.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MivoRia.Common.Core.Utility;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using Newtonsoft.Json;

    /// <summary>
    /// Contains JsonDataString helpers.
    /// </summary>
    internal static class ResultJsonData
    {
        private const string ResultJsonInternalKey = "Internal";

        private const string ResultJsonApmIntegrationKey = "Apm";

        private const string ResultJsonApmRequestKey = "ApmRequest";

        private const string ResultJsonApmResponseKey = "ApmResponse";

        private const string DebugTraceAgentStack = "AgentStack";

        private const string DebugTraceAgentVersionKey = "AgentVersion";

        private const string DebugTraceMachineNameKey = "MachineName";

        private const string DebugTraceIpAddressKey = "IpAddress";

        private const string DebugTraceMacAddressKey = "MacAddress";

        private const string DebugTraceTestEndTimeStampKey = "TestEndTimeStamp";

        private const string DebugTraceTestStartTimeStampKey = "TestStartTimeStamp";

        /// <summary>
        /// Each identifier becomes a key in both the request and response sections, with an empty
        /// string when that header is absent.
        /// </summary>
        private static readonly string[] ApmIntegrationIdentifiers = new[]
                         {
                             "cpguid",
                             "cp_integration",
                             "X-NewRelic-ID",
                             "X-NewRelic-Transaction",
                             "X-NewRelic-App-Data",
                             "signalfx-trace",
                         };

        public enum AgentStack
        {
            Legacy,
            Harmony,
        }

        public static void AssignResultJsonDataToResult(Results res, DateTime? startDate, DateTime endDate)
        {
            if (res?.PrimaryBaseSyntheticNodeTestResults != null)
            {
                PrimaryBaseSyntheticNodeTestResultsData primaryNodeData = res.PrimaryBaseSyntheticNodeTestResults;
                // Both properties are looked up by name on the first step's runtime type. Result
                // types without NextStep get a single JSON string, and types without PageMetric
                // get null APM data.
                System.Reflection.PropertyInfo nextStepProperty = primaryNodeData.GetType().GetProperty("NextStep");
                System.Reflection.PropertyInfo pageMetricProperty = primaryNodeData.GetType().GetProperty("PageMetric");

                if (nextStepProperty != null)
                {
                    // Follows NextStep until it gives null or something that is not a step,
                    // writing JSON on every step along the way. The PageMetric property found on
                    // the first step is read from each step.
                    do
                    {
                        primaryNodeData.JsonDataString = GetResultJsonData(primaryNodeData, startDate, endDate, pageMetricProperty?.GetValue(primaryNodeData) as SyntheticNodeWaterfallMetric);
                        primaryNodeData = nextStepProperty.GetValue(primaryNodeData) as PrimaryBaseSyntheticNodeTestResultsData;
                    }
                    while (primaryNodeData != null);
                }
                else
                {
                    res.PrimaryBaseSyntheticNodeTestResults.JsonDataString = GetResultJsonData(res.PrimaryBaseSyntheticNodeTestResults, startDate, endDate, pageMetricProperty?.GetValue(primaryNodeData) as SyntheticNodeWaterfallMetric);
                }
            }
        }

        #region Debug trace

        private static Dictionary<string, Dictionary<string, string>> GetApmIntegrationData(SyntheticNodeWaterfallMetric pageMetric)
        {
            var integrationData = new Dictionary<string, Dictionary<string, string>>
            {
                { ResultJsonApmRequestKey, new Dictionary<string, string>() },
                { ResultJsonApmResponseKey, new Dictionary<string, string>() },
            };

            // Null is returned when there is no page metric or when neither header string is set.
            // If only one is set, the other side still lists every identifier with empty values.
            if (pageMetric is null or { HttpRequestHeaders: null, HttpResponseHeaders: null })
            {
                return null;
            }

            var reqHeaders = ConvertHeaderStringToDictionary(pageMetric.HttpRequestHeaders);
            var respHeaders = ConvertHeaderStringToDictionary(pageMetric.HttpResponseHeaders);

            string reqValue = null;
            string respValue = null;
            foreach (string headerKey in ApmIntegrationIdentifiers)
            {
                // TryGetValue sets the out value to null on a miss, so a value from the previous
                // identifier never carries over.
                reqHeaders?.TryGetValue(headerKey, out reqValue);
                respHeaders?.TryGetValue(headerKey, out respValue);

                integrationData[ResultJsonApmRequestKey].Add(headerKey, reqValue ?? string.Empty);
                integrationData[ResultJsonApmResponseKey].Add(headerKey, respValue ?? string.Empty);
            }

            return integrationData;
        }

        private static Dictionary<string, string> ConvertHeaderStringToDictionary(string text)
        {
            var log = TemporaryManualContainerSingleton.Instance.Log;
            var headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // This method never returns null: empty text and parse errors both give an empty
            // dictionary.
            if (string.IsNullOrEmpty(text))
            {
                return headers;
            }

            try
            {
                // Split into an array of strings containing "Key: Value"
                var parts = text.Split(new[] { '\r', '\n' }).ToArray();
                // CR and LF are split separately, so CRLF endings leave empty entries, and these
                // are dropped here along with lines that lack a colon. Each kept line is then
                // split at its first colon only, so "Key: a:b" gives key Key and value a:b.
                parts = parts.Where(x => !string.IsNullOrEmpty(x) && x.Contains(":")).ToArray();

                // Split between key and value, trim and verify uniqueness
                headers = parts
                          .Select(part => part.Split(new[] { ':' }, 2))
                          .Distinct()
                          .SafeToDictionary(split => split[0].Trim(), split => split[1].Trim(), StringComparer.InvariantCultureIgnoreCase);
            }
            catch (Exception ex)
            {
                // On any parse error, the warning is logged if a log is available, and the empty
                // dictionary created above is returned.
                log?.Warn($"{ex}");
            }

            return headers;
        }

        private static Dictionary<string, Dictionary<string, string>> GetInternalDebugTraceData(PrimaryBaseSyntheticNodeTestResultsData data, AgentStack agentStack, DateTime? startTime, DateTime endTime)
        {
            var debugTraceData = new Dictionary<string, Dictionary<string, string>>();
            var internalData = new Dictionary<string, string>();

            string currentVersion = ProcessUtility.ApplicationVersion;
            string currentMachine = Environment.MachineName;
            var currentNic = NetworkUtility.GetNicWithDefaultGateway();
            var currentIp = NetworkUtility.GetIpFromNic(currentNic);
            string currentMac = NetworkUtility.GetMacFromNic(currentNic);

            internalData.Add(DebugTraceAgentStack, agentStack.ToString());
            // Each value is added only when present, so a missing version, machine name, IP or MAC
            // just leaves its key out.
            if (!string.IsNullOrEmpty(currentVersion))
            {
                internalData.Add(DebugTraceAgentVersionKey, currentVersion);
            }

            if (!string.IsNullOrEmpty(currentMachine))
            {
                internalData.Add(DebugTraceMachineNameKey, currentMachine);
            }

            if (currentIp != null)
            {
                internalData.Add(DebugTraceIpAddressKey, currentIp.ToString());
            }

            if (currentMac != null)
            {
                internalData.Add(DebugTraceMacAddressKey, currentMac.ToString());
            }

            // Both timestamps are written only when a start time is known; an end time alone is
            // never recorded.
            if (startTime != null)
            {
                internalData.Add(DebugTraceTestStartTimeStampKey, GetTimeInMSec(startTime.Value));
                internalData.Add(DebugTraceTestEndTimeStampKey, GetTimeInMSec(endTime));
            }

            debugTraceData.Add(ResultJsonInternalKey, internalData);

            return debugTraceData;
        }

        private static string GetTimeInMSec(DateTime date)
        {
            // Formats as month/day/year hours:minutes:seconds.milliseconds with zero padding and
            // invariant culture. For example, 9 hours, 5 minutes, 3 seconds and 7 ms render as
            // 09:05:03.007.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}.{6:d3}", date.Month, date.Day, date.Year, date.Hour, date.Minute, date.Second, date.Millisecond);
        }
        #endregion
        /// <summary>
        /// Callers that omit agentStack are labelled Harmony, and AssignResultJsonDataToResult
        /// always omits it.
        /// </summary>
        public static string GetResultJsonData(PrimaryBaseSyntheticNodeTestResultsData data, DateTime? startTime, DateTime endTime, SyntheticNodeWaterfallMetric pageMetric = null, AgentStack agentStack = AgentStack.Harmony)
        {
            var debugTrace = GetInternalDebugTraceData(data, agentStack, startTime, endTime);
            var trackerValues = GetApmIntegrationData(pageMetric);

            // A null APM section serializes as JSON null, so consumers always see two array
            // entries.
            string json = JsonConvert.SerializeObject(new[] { debugTrace, trackerValues });
            return json;
        }

        #region Helper Methods

        /// <summary>
        /// Unlike Enumerable.ToDictionary, a repeated key overwrites the earlier value instead of
        /// throwing. A null source gives an empty dictionary, and a null comparer means the key
        /// type's default equality.
        /// </summary>
        public static Dictionary<TKey, TElement> SafeToDictionary<TSource, TKey, TElement>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector,
            IEqualityComparer<TKey> comparer = null)
        {
            var dictionary = new Dictionary<TKey, TElement>(comparer);
            if (source == null)
            {
                return dictionary;
            }

            foreach (TSource element in source)
            {
                dictionary[keySelector(element)] = elementSelector(element);
            }

            return dictionary;
        }

        #endregion
    }
}
