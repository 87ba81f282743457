/*
 * Keeps one GlimpseEndpointBandwidthRunData per (sonar group, device) in the dictionary inherited
 * from DictionaryJob, saved as a compressed cache file, and limits how often each device may be
 * asked to run a bandwidth test. A caller claims a slot with RequestForBandwidthTestRun, which
 * stamps the request time and clears the response time; ResponseToBandwidthTestRun later records
 * the answer. CanRequestBandwidthTestRun checks without changing anything. Every dictionary access
 * here holds _lockDictionary. DoWork prunes records that could already be scheduled again, because
 * a missing record is treated the same as an eligible one. AddParameters sets the static timing
 * values that the records read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Serialization;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseEndpointBandwidthRunsDictionaryJob : DictionaryJob<(int, long), GlimpseEndpointBandwidthRunData>, IMonitorQuery
    {
        #region Constants
        public const string ClassName = @"GlimpseEndpointBandwidthRunsDictionaryJob";
        private const string CacheFileName = @"endpoint_bandwidth_runs.dat.gz";
        private const byte CurrentCacheFileVersion = 1;
        private const string MonitorParameterSonarGroupId = "sg";
        private static readonly List<MonitorParameter> ListMonitorParameters = new List<MonitorParameter>
        {
            new MonitorParameter(MonitorParameter.ParameterKeySearch, @"Specifies value to search in the table"),
        };
        #region IntConfigParameters
        //MaxEndpointBandwidthTestsPerDay
        private const string ParameterMaxTestsPerDay = @"MaxEndpointBandwidthTestsPerDay";
        private const string ParameterMaxTestsPerDayDescription = @"This specifies the maximum number of Endpoint Bandwidth test runs per day per device.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestsPerDayLimits = new ConfigParameterIntegerLimits(4, 48, 12);
        //EndpointBandwidthRunsDictionaryRequestTimeoutSecs
        private const string ParameterRequestTimeoutSecs = @"EndpointBandwidthRunsDictionaryRequestTimeoutSecs";
        private const string ParameterRequestTimeoutSecsDescription = @"This specifies the time in seconds between when a bandwidth test is scheduled on an Endpoint Agent (request) and when the Endpoint Agent finally responds. If the Endpoint Agent does not respond in time, another bandwidth test run will be allowed.";
        private static readonly ConfigParameterIntegerLimits ParameterRequestTimeoutSecsLimits = new ConfigParameterIntegerLimits(120, 1800, 600);
        #endregion IntConfigParameters
        private static readonly string MonitorDescriptionStatic = $@"This lists last Endpoint RealUser Bandwidth Runs Records of {ClassName} that get processed.";
        /// <summary>
        /// Assigned to RunFrequencySec in the constructor, giving one hour.
        /// </summary>
        private const int RunFreqSec = 3600;
        #endregion
        #region Member Variables
        /// <summary>
        /// Guards only Init; dictionary access uses the inherited _lockDictionary.
        /// </summary>
        private static object _lockObject=new object();
        #endregion
        #region Properties
        public static GlimpseEndpointBandwidthRunsDictionaryJob Instance { get; private set; } = null;

        public static int RequestTimeoutSecs { get; private set; }

        public static TimeSpan TimeBetweenBandwidthRuns { get; private set; }

        public string MonitorDescription => MonitorDescriptionStatic;
        public string MonitorName => @"glimpse-endpoint-bandwidth-runs";
        #endregion
        #region Constructors
        private GlimpseEndpointBandwidthRunsDictionaryJob() : base(CurrentCacheFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
        {
            IsCompressed = true;
            RunFrequencySec = RunFreqSec;
        }
        #endregion
        #region Methods
        /// <summary>
        /// A second call throws SingletonAlreadyInitializedException instead of returning the
        /// existing instance, so Init must be called exactly once.
        /// </summary>
        public static GlimpseEndpointBandwidthRunsDictionaryJob Init()
        {
            lock(_lockObject)
            {
                if (null == Instance)
                {
                    Instance = new GlimpseEndpointBandwidthRunsDictionaryJob();
                    MonitorQuerySingleton.Instance.Add(Instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return Instance;
        }

        /// <summary>
        /// The tests-per-day value becomes the gap between runs: 12 gives TicksPerDay / 12 = 2
        /// hours, 48 gives 30 minutes and 4 gives 6 hours. The timeout value is stored as given.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            //MaxEndpointBandwidthTestsPerDay
            parameters.Add(
                new IntConfigParameter(
                    ParameterMaxTestsPerDay,
                    ParameterMaxTestsPerDayDescription,
                    ParameterMaxTestsPerDayLimits,
                    x => TimeBetweenBandwidthRuns = new TimeSpan(TimeSpan.TicksPerDay / x)
                    )
                );
            //EndpointBandwidthRunsDictionaryRequestTimeoutSecs
            parameters.Add(
                new IntConfigParameter(
                    ParameterRequestTimeoutSecs,
                    ParameterRequestTimeoutSecsDescription,
                    ParameterRequestTimeoutSecsLimits,
                x => RequestTimeoutSecs = x
                )
            );
        }
        #endregion Methods
        #region Overrides
        public override bool DoWork()
        {
            // Captured before base.DoWork so that the same value decides both branches. Cleanup
            // runs after the base work on the first iteration and before it on later ones, once
            // per call either way.
            bool first=IsFirstIteration;
            if (!first)
            {
                CleanupOldLastBandwidthRuns();
            }
            bool retval = base.DoWork();
            if (first)
            {
                CleanupOldLastBandwidthRuns();
            }
            return retval;
        }

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter sb = new HtmlWriter();
            MonitorFormat format = MonitorFormat.HtmlJava;
            //SonarGroupId
            int sonarGroupId=0;
            // Null parameters or a missing key leave 0, and unparsable text also gives 0, because
            // int.TryParse sets the out value to 0 on failure.
            if (parameters?.TryGetValue(MonitorParameterSonarGroupId, out string s) ?? false)
            {
                int.TryParse(s, out sonarGroupId);
            }
            // The ":sonar-group-id=N" suffix is added only for a positive id.
            sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $@"{MonitorQuerySingleton.GetMonitorAnchor(this)}{((0<sonarGroupId)?$@":sonar-group-id={sonarGroupId}":string.Empty)}"));

            int countTotal = Count;
            //Table
            sb.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format))
                .TableKeyValueRecord("Total-Count", countTotal)
            .TableEnd()
            .Hr()
            .Append(MonitorParameter.CreateScriptForSearchOnClick(this))
            .Append(MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters))
                .Hr();
            // A positive id lists that group's records. They are copied under the lock so that the
            // HTML is built after the lock is released.
            if (sonarGroupId>0)
            {
                List<GlimpseEndpointBandwidthRunData> data;
                lock (_lockDictionary)
                {
                    data = new List<GlimpseEndpointBandwidthRunData>(_dictionaryData.Values.Where(x=>x.SonarGroupId==sonarGroupId));
                }
                //SonarGroupData
                sb.Table()
                    .TableKeyValueHeader()
                    .TableKeyValueRecord("Sonar-Group", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, sonarGroupId))
                    .TableKeyValueRecord("Records", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, data))
                .TableEnd();

            }
            else
            if(countTotal>0)
            {
                // Counts records per sonar group. Example: keys (5,1), (5,2) and (7,9) give {5: 2,
                // 7: 1}.
                Dictionary<int, int> dictionary = new Dictionary<int, int>();
                lock(_lockDictionary)
                {
                    foreach ((int, long) key in _dictionaryData.Keys)
                    {
                        // A missing group leaves value at 0, so its first key counts as 1.
                        dictionary.TryGetValue(key.Item1, out int value);
                        ++value;
                        dictionary[key.Item1]= value;
                    }
                }

                sb.Table()
                    .Tr()
                        .Th("Sonar-Group-ID")
                        .Th("Count")
                    .TrEnd();
                // Each row links back to this page with sg set to that group, which opens the
                // per-group listing.
                foreach (KeyValuePair<int, int> item in dictionary)
                {
                    sb.Tr()
                        .Td(MonitorQuerySingleton.GetMonitorAnchor(this, $@"{MonitorParameterSonarGroupId}={item.Key}", item.Key))
                        .Td(item.Value)
                    .TrEnd();
                }

                sb.TableEnd();
            }
            //</body></html>
            sb.BodyEndHtmlEnd();

            string retVal = sb.ToString();
            return retVal;
        }

        #endregion
        /// <summary>
        /// No record means the device was never requested or has been pruned, so the request is
        /// allowed.
        /// </summary>
        public bool CanRequestBandwidthTestRun(int sonarGroupId, long deviceId, DateTime utcNow)
        {
            lock (_lockDictionary)
            {
                return
                    !_dictionaryData.TryGetValue((sonarGroupId, deviceId), out var data)
                    ||
                    data.CanScheduleAgain(utcNow);
            }
}

        /// <summary>
        /// The check and the claim happen under one lock, so two concurrent callers for the same
        /// key cannot both get true.
        /// </summary>
        public bool RequestForBandwidthTestRun(int sonarGroupId, long deviceId, DateTime utcNow)
        {
            var key=(sonarGroupId, deviceId);
            lock (_lockDictionary)
            {
                if(!_dictionaryData.TryGetValue(key, out var data))
                {
                    data= new GlimpseEndpointBandwidthRunData(sonarGroupId, deviceId);
                    _dictionaryData[key]= data;
                }
                else if(!data.CanScheduleAgain(utcNow))
                {
                    return false;
                }
                //Reset
                data.LastRequestTimestamp= utcNow;
                // Clearing the response ties eligibility to the request timeout alone until a
                // response arrives.
                data.LastResponseTimestamp= DateTime.MinValue;
                return true;
            }
        }

        /// <summary>
        /// A response with no record, for example after pruning, creates one whose request time
        /// stays MinValue. The response time only ever moves forward.
        /// </summary>
        public void ResponseToBandwidthTestRun(int sonarGroupId, long deviceId, DateTime utcNow)
        {
            var key = (sonarGroupId, deviceId);
            lock (_lockDictionary)
            {
                if (!_dictionaryData.TryGetValue(key, out var data))
                {
                    data = new GlimpseEndpointBandwidthRunData(sonarGroupId, deviceId);
                    _dictionaryData[key] = data;
                }

                if (data.LastResponseTimestamp<utcNow)
                {
                    data.LastResponseTimestamp = utcNow;
                }
            }

        }

        /// <summary>
        /// With no existing record, the passed object itself is stored, so later changes to it
        /// through the caller's reference change the dictionary entry.
        /// </summary>
        public void MergeBandwidthRunData(GlimpseEndpointBandwidthRunData bandwidthRunData)
        {
            var key = (bandwidthRunData.SonarGroupId, bandwidthRunData.DeviceId);
            lock (_lockDictionary)
            {
                if (!_dictionaryData.TryGetValue(key, out var data))
                {
                    _dictionaryData[key] = bandwidthRunData;
                }
                else
                {
                    data.Merge(bandwidthRunData);
                }
            }
        }

        /// <summary>
        /// Removes every record that CanScheduleAgain accepts at the timer's start time, since
        /// dropping it gives callers the same answer. What remains are devices in cooldown or with
        /// a pending request.
        /// </summary>
        private void CleanupOldLastBandwidthRuns()
        {
            LoggerTimer lt = new LoggerTimer(Log); 
            DateTime utcNow = lt.UtcStartTime;
            int removed = 0;
            lock (_lockDictionary)
            {
                int count = Count;
                // An empty dictionary returns inside the lock, and the timer is then never
                // stopped.
                if (0 == count)
                {
                    return;
                }

                // Keys are collected first and removed after the loop because a Dictionary cannot
                // be changed while it is being enumerated. The list stays null when nothing
                // qualifies.
                List<(int, long)> list = null;
                foreach (var kvp in _dictionaryData)
                {
                    var bandwidthRunData = kvp.Value;

                    if (bandwidthRunData.CanScheduleAgain(utcNow))
                    {
                        if (null == list)
                        {
                            list = new List<(int, long)>();
                        }

                        list.Add(kvp.Key);
                    }
                }
                removed = list.SafeCount();
                if (0 < removed)
                {
                    for (int i = 0; i < removed; ++i)
                    {
                        _dictionaryData.Remove(list[i]);
                    }
                }

            }
            // The timing is logged only when records were removed.
            if(0<removed)
            {
                lt.Suffix = $@"removals={removed}";
                lt.Stop();
            }

        }


    }
}
