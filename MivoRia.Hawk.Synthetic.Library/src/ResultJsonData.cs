/*
 * Builds a JSON string for each synthetic test result that combines details about the agent host
 * with selected APM-related header values taken from the page's waterfall metric.
 * AssignResultJsonDataToResult walks the chain of result steps through reflection and stores each
 * step's JSON in JsonDataString. GetResultJsonData serializes a two-element array: the Internal
 * host data, then the Apm data. Header text is parsed into case-insensitive dictionaries by
 * ConvertHeaderStringToDictionary, which uses SafeToDictionary so that a repeated header name
 * overwrites the earlier value instead of throwing.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Log;
using System.Linq;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Synthetic.Library
{
    public static class ResultJsonData
    {
        /// <summary>
        /// These header names are looked up in both the request and the response headers, and each
        /// one appears in the Apm output, with an empty value when the header is absent.
        /// </summary>
        private static readonly string[] ApmIntegrationIdentifiers = { "cpguid", "cp_integration", "X-NewRelic-ID",
             "X-NewRelic-Transaction", "X-NewRelic-App-Data", "signalfx-trace" };

        private static readonly Logger _log = LoggerSingleton.Log;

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
        /// Serialized by name into the AgentStack entry; callers in this class always pass Legacy.
        /// </summary>
        public enum AgentStack
        {
            Legacy,
            Harmony
        }

        public static void AssignResultJsonDataToResult(Results res, DateTime? startDate, DateTime endDate)
        {
            // A null result or a null primary entry makes the call do nothing.
            if (res?.PrimaryBaseSyntheticNodeTestResults != null)
            {
                var entry = res.PrimaryBaseSyntheticNodeTestResults;

                //Iterate from first to last and get pageMetrics if !=null.

                var nextStepProperty = entry.GetType().GetProperty("NextStep");
                // Both PropertyInfo objects come from the first entry's runtime type and are
                // reused for every step in the chain.
                var pageMetricProperty = entry.GetType().GetProperty("PageMetric");

				if(nextStepProperty != null)
				{
					// Every step gets the same start and end times; the loop ends when NextStep is
					// null or does not hold a PrimaryBaseSyntheticNodeTestResultsData, since the
					// as cast then yields null.
					do
					{
						entry.JsonDataString = GetResultJsonData(entry, startDate, endDate, pageMetricProperty?.GetValue(entry) as SyntheticNodeWaterfallMetric, AgentStack.Legacy);
						entry = nextStepProperty.GetValue(entry) as PrimaryBaseSyntheticNodeTestResultsData;
					} 
					while (entry != null);
				}
				else
				{
					// Without a NextStep property, only the primary entry receives JSON.
					res.PrimaryBaseSyntheticNodeTestResults.JsonDataString = GetResultJsonData(res.PrimaryBaseSyntheticNodeTestResults, startDate,endDate, pageMetricProperty?.GetValue(entry) as SyntheticNodeWaterfallMetric, AgentStack.Legacy);
				}
            }
        }

        private static Dictionary<string, string> ConvertHeaderStringToDictionary(string text)
        {
            // Case-insensitive, so a header sent as "x-newrelic-id" still matches the identifier
            // "X-NewRelic-ID".
            Dictionary<string, string> headersDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (string.IsNullOrEmpty(text))
            {
                return headersDictionary;
            }

            try
            {
                // first split the string by new line so you get individual key:value pairs
                var keyValuePairs = text.Split(new[] { '\r', '\n' }).ToArray();

                // filter out any empty lines, then split by colon.  Remove duplicates, add to dictionary
                keyValuePairs = keyValuePairs
                                   .Where(x => !string.IsNullOrEmpty(x) && x.Contains(":"))
                                   .ToArray();

                headersDictionary = keyValuePairs
                        .Select(part => part.Split(new[] { ':' }, 2))
                        .Distinct()
                        .SafeToDictionary(split => split[0].Trim(), split => split[1].Trim(), StringComparer.InvariantCultureIgnoreCase);

            }
            catch (Exception ex)
            {
                // On an exception the empty dictionary created above is returned, because
                // headersDictionary is replaced only after the whole query succeeds.
                _log?.Warn(ex.ToString());
            }

            return headersDictionary;
        }

        //Ref: integration-documentation.docx
        //Implement integration per APM integration document
        //Identify supported APM vendor products and their header keys for json.
        //Supported keys = 'cpguid', 'cp_integration', and specific APM vendor keys
        private static Dictionary<string, Dictionary<string, string>> GetApmIntegrationData(SyntheticNodeWaterfallMetric pageMetric)
        {
            var keyValues = new Dictionary<string, Dictionary<string, string>>()
            {
                { ResultJsonApmRequestKey, new Dictionary<string, string>() },
                { ResultJsonApmResponseKey, new Dictionary<string, string>() }
            };

            // Null is returned only when both header strings are null; if just one is present, the
            // other parses to an empty dictionary and all its values become empty strings.
            if (pageMetric == null || (pageMetric.HttpRequestHeaders == null && pageMetric.HttpResponseHeaders == null))
            {
                return null;
            }

            var requestHeaderDictionary  = ConvertHeaderStringToDictionary(pageMetric.HttpRequestHeaders);
            var responseHeaderDictionary = ConvertHeaderStringToDictionary(pageMetric.HttpResponseHeaders);

            string requestValue;
            string responseValue;

            foreach (var text in ApmIntegrationIdentifiers)
            {
                if (requestHeaderDictionary != null)
                    requestHeaderDictionary.TryGetValue(text, out requestValue);
                else
                    requestValue = null;

                if (responseHeaderDictionary != null)
                    responseHeaderDictionary.TryGetValue(text, out responseValue);
                else
                    responseValue = null;

                keyValues[ResultJsonApmRequestKey].Add(text, requestValue ?? string.Empty);
                keyValues[ResultJsonApmResponseKey].Add(text, responseValue ?? string.Empty);
            }

            return keyValues;
        }

        private static Dictionary<string, Dictionary<string, string>> GetInternalDebugTraceData
        (PrimaryBaseSyntheticNodeTestResultsData data, AgentStack agentStack, DateTime? startTime, DateTime endTime)
        {
            // The host values are nested under a single "Internal" key, giving JSON of the form
            // {"Internal":{...}}.
            var result = new Dictionary<string, Dictionary<string, string>>();
            var dictionary = new Dictionary<string, string>();

            var agentVersion = ProcessUtility.ApplicationVersion;
            var machineName = Environment.MachineName;
            // The IP and MAC come from the network interface that has a default gateway; either
            // one is left out of the output when it comes back null.
            var networkInterface = NetworkUtility.GetNicWithDefaultGateway();
            var ipAdress = NetworkUtility.GetIpFromNic(networkInterface);

            var macAdress = NetworkUtility.GetMacFromNic(networkInterface);

            // AgentStack is always present, while the entries below are added only when their
            // value is available.
            dictionary.Add(DebugTraceAgentStack, agentStack.ToString());
            if (!string.IsNullOrEmpty(agentVersion))
            {
                dictionary.Add(DebugTraceAgentVersionKey, $"{agentVersion}");
            }

            if (!string.IsNullOrEmpty(machineName))
            {
                dictionary.Add(DebugTraceMachineNameKey, machineName);
            }

            if (ipAdress != null)
            {
                dictionary.Add(DebugTraceIpAddressKey, ipAdress.ToString());
            }

            if (macAdress != null)
            {
                dictionary.Add(DebugTraceMacAddressKey, macAdress.ToString());
            }

            // The end timestamp is written only when a start time is given, so both timestamps
            // appear together or neither does.
            if (startTime != null)
            {
                dictionary.Add(DebugTraceTestStartTimeStampKey, GetTimeInMSec((DateTime)startTime));
                dictionary.Add(DebugTraceTestEndTimeStampKey, GetTimeInMSec(endTime));
            }

            result.Add(ResultJsonInternalKey, dictionary);

            return result;
        }

        private static string GetTimeInMSec(DateTime date)
        {
            // Month-first, invariant culture, zero-padded, with no time zone; e.g. month 3, day 5,
            // hour 14, minute 7, second 9 and 42 ms give "03/05/" then the four-digit year and "
            // 14:07:09.042".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}.{6:d3}", date.Month, date.Day, date.Year, date.Hour, date.Minute, date.Second, date.Millisecond);
        }

        /// <summary>
        /// Json Data will contain internal Silicon data and 3rd party APM integration information.
        /// </summary>
        public static string GetResultJsonData(PrimaryBaseSyntheticNodeTestResultsData data,
                                                DateTime? startTime,
                                                DateTime endTime,
                                                SyntheticNodeWaterfallMetric pageMetric = null,
                                                AgentStack agentStack = AgentStack.Legacy)
        {
            var Internal = GetInternalDebugTraceData(data, agentStack, startTime, endTime);

            //APM Integration Data is published only for Full Page Tests or API Test that publish webpage metric data.
            var Apm = GetApmIntegrationData(pageMetric);

            // The result has the form
            // [{"Internal":{...}},{"ApmRequest":{...},"ApmResponse":{...}}], with the second
            // element serialized as null when there are no header strings.
            var jsonResult = JsonConvert.SerializeObject(new[] { Internal, Apm });
            return jsonResult;
        }

        /// <summary>
        /// Unlike ToDictionary, a repeated key replaces the earlier value instead of throwing, and
        /// a null source yields an empty dictionary; a null comparer falls back to the key type's
        /// default equality.
        /// </summary>
        public static Dictionary<TKey, TElement> SafeToDictionary<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer = null)
        {
            var result = new Dictionary<TKey, TElement>(comparer);
            if (source == null)
                return result;
            foreach (var entry in source)
                result[keySelector(entry)] = elementSelector(entry);
            return result;
        }
    }
}
