using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using MivoRia.Common.Core.Utility;   //ProcessUtility
using MivoRia.Common.Core.Extensions;    //SafeToString

using System.Reflection;
using System.Linq;

using Newtonsoft.Json;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal static class ResultJsonData
    {
        /// <summary>
        /// The member name is written into the JSON via ToString, so renaming a member changes the
        /// output.
        /// </summary>
        public enum AgentStack
        {
            Legacy,
            Harmony
        }

        // JSON data keys
        private const string ResultJsonInternalKey = "Internal";
        /// <summary>
        /// These key names appear in the emitted JSON, and changing them changes what is sent.
        /// </summary>
        private const string ResultJsonApmIntegrationKey = "Apm";
        private const string ResultJsonApmRequestKey = "ApmRequest";
        private const string ResultJsonApmResponseKey = "ApmResponse"; 

        //debug data
        private const string DebugTraceAgentStack = "AgentStack";
        private const string DebugTraceAgentVersionKey = "AgentVersion";
        private const string DebugTraceMachineNameKey = "MachineName";
        private const string DebugTraceIpAddressKey = "IpAddress";
        private const string DebugTraceMacAddressKey = "MacAddress";
        private const string DebugTraceTestEndTimeStampKey = "TestEndTimeStamp";
        private const string DebugTraceTestStartTimeStampKey = "TestStartTimeStamp";

        //APM data
        private static readonly string[] ApmIntegrationIdentifiers = { "cpguid", "cp_integration", "X-NewRelic-ID", "X-NewRelic-Transaction", "X-NewRelic-App-Data", "signalfx-trace" };

        /*
         * Starting with V2, debug object will be in JSON string
         * returns result object with jsondata attached as json string
         */
        public static void AssignResultJsonDataToResult(Results res, DateTime? startDate, DateTime endDate)
        {
            // A null result, or one without primary data, is left untouched.
            if (res?.PrimaryBaseSyntheticNodeTestResults != null)
            {
                var resParent = res.PrimaryBaseSyntheticNodeTestResults;

                // Properties are looked up on the runtime type, so only result types declaring
                // NextStep are walked as a chain.
                PropertyInfo nextStepProp = resParent.GetType().GetProperty("NextStep");

                PropertyInfo pageMetricProp = resParent.GetType().GetProperty("PageMetric");

                // if has nextStep (page result object), handle nextstep and all children
                if (nextStepProp != null)
                {
                    // recurse the result objects through nextstep
                    while (resParent != null)
                    {
                        // Each step in the chain gets its own JSON string.
                        resParent.JsonDataString = GetResultJsonData(
                            resParent,
                            startDate,
                            endDate,
                            pageMetricProp?.GetValue(resParent) as SyntheticNodeWaterfallMetric);

                        // set the next result object
                        resParent = nextStepProp.GetValue(resParent) as PrimaryBaseSyntheticNodeTestResultsData;
                    }
                }
                else // webpage test, no page, no children
                    res.PrimaryBaseSyntheticNodeTestResults.JsonDataString = GetResultJsonData(
                        res.PrimaryBaseSyntheticNodeTestResults, 
                        startDate, 
                        endDate, 
                        pageMetricProp?.GetValue(resParent) as SyntheticNodeWaterfallMetric);
            }
        }

        private static Dictionary<string, string> ConvertHeaderStringToDictionary(string text)
        {
            // The log may be null, which is why it is only used with ?.
            var log = TemporaryManualContainerSingleton.Instance.Log;
            
            /*
                *   when an exception is thrown, error is written to test result log file and
                *   returns an empty (non-null) dictionary object so no APM fields will be added
                */
            var retDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            if (string.IsNullOrEmpty(text))
                return retDict;

            try
            {
                //get response to an array of split name and value
                var data = text.Split('\r', '\n').ToArray();
                // Lines without a colon are dropped, including status lines such as "HTTP/1.1 200
                // OK".
                data = data.Where(x => !string.IsNullOrEmpty(x) && x.Contains(":")).ToArray();

                // Each line is split at its first colon only, so "X-NewRelic-ID: abc:1" keeps
                // "abc:1" as the value. Duplicate names are settled in SafeToDictionary, where the
                // last one wins.
                var nameValue = data.Select(part => part.Split(new[] { ':' }, 2)).Distinct();

                //quick clean of parsed data to dictionary
                return nameValue.SafeToDictionary(
                      split => split[0].Trim(),
                      split => split[1].Trim(),
                      StringComparer.InvariantCultureIgnoreCase
                      );
            }
            catch(Exception ex)
            {
                log?.Warn(ex.ToString());
            }

            return retDict;
        }

        private static Dictionary<string, Dictionary<string, string>> GetApmIntegrationData(SyntheticNodeWaterfallMetric pageMetric)
        {
            var headerDictionary = new Dictionary<string, Dictionary<string, string>>();
            headerDictionary.Add(ResultJsonApmRequestKey, new Dictionary<string, string>());
            headerDictionary.Add(ResultJsonApmResponseKey, new Dictionary<string, string>());

            // With no metric or no header text, the APM section is null. The second JSON array
            // element is then null.
            if (pageMetric == null || (pageMetric.HttpRequestHeaders == null && pageMetric.HttpResponseHeaders == null)) return null;

            var requestHeaders = ConvertHeaderStringToDictionary(pageMetric.HttpRequestHeaders);
            var responseHeaders = ConvertHeaderStringToDictionary(pageMetric.HttpResponseHeaders);

            string requestVal = null;
            string responseVal = null;

            foreach (var identifier in ApmIntegrationIdentifiers)
            {
                // TryGetValue assigns null on a miss, so a value from an earlier identifier never
                // carries over into the next one.
                if (requestHeaders != null) requestHeaders.TryGetValue(identifier, out requestVal);
                if (responseHeaders != null) responseHeaders.TryGetValue(identifier, out responseVal);

                // Every identifier appears in both maps, with an empty string when the header is
                // absent.
                headerDictionary[ResultJsonApmRequestKey].Add(identifier, requestVal ?? string.Empty);
                headerDictionary[ResultJsonApmResponseKey].Add(identifier, responseVal ?? string.Empty);
            }

            return headerDictionary;
        }

        private static Dictionary<string, Dictionary<string, string>> GetInternalDebugTraceData
            (PrimaryBaseSyntheticNodeTestResultsData data,
            AgentStack agentStack,
            DateTime? startTime,
            DateTime endTime)
        {
            var debugDictionary = new Dictionary<string, Dictionary<string, string>>();
            var internalDictionary = new Dictionary<string, string>();

            var agentVersion = ProcessUtility.ApplicationVersion;
            var machineName = System.Environment.MachineName;
            // IP and MAC come from the default-gateway interface. Either one may be null and is
            // then omitted.
            var networkInterface = NetworkUtility.GetNicWithDefaultGateway();
            var ip = NetworkUtility.GetIpFromNic(networkInterface);
            var mac = NetworkUtility.GetMacFromNic(networkInterface);

            internalDictionary.Add(DebugTraceAgentStack, agentStack.ToString() );
            // Empty values are omitted, so the key is absent rather than blank.
            if (!string.IsNullOrEmpty(agentVersion)) internalDictionary.Add(DebugTraceAgentVersionKey, agentVersion);
            if (!string.IsNullOrEmpty(machineName)) internalDictionary.Add(DebugTraceMachineNameKey, machineName);
            if (ip != null) internalDictionary.Add(DebugTraceIpAddressKey, ip.ToString() );
            if (mac != null) internalDictionary.Add(DebugTraceMacAddressKey, mac.ToString() );

            // Timestamps are written only as a pair. The end time alone is never recorded.
            if (startTime.HasValue)
            {
                internalDictionary.Add(DebugTraceTestStartTimeStampKey, GetTimeInMSec(startTime.Value));
                internalDictionary.Add(DebugTraceTestEndTimeStampKey, GetTimeInMSec(endTime));
            }

            debugDictionary.Add(ResultJsonInternalKey, internalDictionary);

            return debugDictionary;
        }

        private static string GetTimeInMSec(DateTime date)
        {
            // Uses a month/day/year 24-hour pattern with milliseconds and invariant culture. The
            // DateTime is formatted as-is, with no time-zone conversion.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}.{6:d3}", date.Month, date.Day, date.Year, date.Hour, date.Minute, date.Second, date.Millisecond);
        }

        /*
        *   entry point for theresult json data
        *   when adding a new json section, call within this function (and add to GetResultJsonData as output variable)
        * 
        *   [{}, {}]
        */
        public static string GetResultJsonData(PrimaryBaseSyntheticNodeTestResultsData data,
            DateTime? startTime,
            DateTime endTime,
            SyntheticNodeWaterfallMetric pageMetric = null,
            AgentStack agentStack = AgentStack.Harmony)
        {
            // debug section
            var debugSectionData = GetInternalDebugTraceData(data, agentStack, startTime, endTime);

            // apm section
            var apmSectionData = GetApmIntegrationData(pageMetric);

            // add all data sections below
            var output = JsonConvert.SerializeObject(new[] { debugSectionData, apmSectionData });

            // Shape: [{"Internal":{...}},{"ApmRequest":{...},"ApmResponse":{...}}]. The second
            // element is null when no header data exists.
            return output;
        }

        /*
         * When source is null, return an empty dictionary.
         * This is required because some response headers (such as www-authenticate) return null response header values, we dont want to throw exception and just return a blank dictionary, not break the whole lt
         */
        public static Dictionary<TKey, TElement> SafeToDictionary<TSource, TKey, TElement>(this IEnumerable<TSource> source,
                                           Func<TSource, TKey> keySelector,
                                           Func<TSource, TElement> elementSelector,
                                           IEqualityComparer<TKey> comparer = null)
        {
            // A null comparer gives the default equality for TKey. Unlike ToDictionary, duplicate
            // keys overwrite instead of throwing.
            var d = new Dictionary<TKey, TElement>(comparer);
            if (source == null)
            {
                return d;  // return non-null when you can as it avoid null-reference exceptions later on
            }

            foreach (var elem in source)
            {
                //set if dupe exists
                d[keySelector(elem)] = elementSelector(elem);
            }

            return d;
        }
    }
}
