/*
 * Keeps one shared, cached table of recent lookup times per DNS name server and uses it to order
 * the name-server records of a DNS trace, favouring the fastest server. The static Update turns
 * each lookup's stats into a timed entry, and a failed socket call is stored as int.MaxValue.
 * ChooseBiasedGroupItems reads those entries and puts first either the fastest server or, at
 * random, a slower one, chosen by the configured bias percentage. DoWork prunes entries older than
 * the configured minimum age before it hands off to the base dictionary job. Init must run once to
 * create the instance and register it for monitor queries, and every dictionary access is taken
 * under _lockDictionary.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Synthetic.Library
{
    public class DnsExperienceNameServerCacheJob : DictionaryJob<string, DnsExperienceNameServerCacheData>, IMonitorQuery
    {
        #region Constants

        private const string CacheFileName = "dns_experience_name_server_job_cache.dat.gz";
        /// <summary>
        /// Passed with CacheFileName and the cache directory to the base constructor.
        /// </summary>
        private const byte CurrentFileVersion = 0x01;

        private const string ParameterIsActive = "DnsExperienceNameServerCacheJobIsActive";
        private const string ParameterIsActiveDescription = "If set, then the 'DNS-Experience' anme-server cache job will be activated.";
        private const bool ParameterIsActiveDefault = true;

        private const string ParameterBiasPercentage = "DnsExperienceNameServerCacheJobBiasPercentage";
        private const string ParameterBiasPercentageDescription = "Specifies the % of the time to choose the best RTT (round-trip-time) from a set of Domain Name Servers.";
        /// <summary>
        /// DefaultInt of these limits seeds _biasPercentage until the configuration callback sets a
        /// value.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterBiasPercentageLimits = new ConfigParameterIntegerLimits(80, 50, 100);

        private const string ParameterMinAgeSecToExpire = "DnsExperienceNameServerCacheJobMinAgeSecToExpire";
        private const string ParameterMinAgeSecToExpireDescription = "Specifies the min-#-of-sec to expire the 'DnsExperienceNameServerCacheData' data.";
        /// <summary>
        /// The three values are one day, one hour and thirty days, expressed in seconds.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecToExpireLimits = new ConfigParameterIntegerLimits(60 * 60 * 24, 60 * 60 * 1, 60 * 60 * 24 * 30);

        /// <summary>
        /// Query keys read by GetMonitorResults; when "all" equals "1", any "name" value is
        /// ignored.
        /// </summary>
        private const string MonitorParameterAll = "all";
        private const string MonitorParameterNameServer = "name";

        #endregion

        #region Data-Members

        /// <summary>
        /// Set only by Init, and Init throws on a second call, so at most one instance exists.
        /// </summary>
        private static DnsExperienceNameServerCacheJob _instance;
        private static object _lockStatic = new object();

        /// <summary>
        /// These fields are static so that the static configuration callbacks can write them
        /// whether or not an instance exists yet.
        /// </summary>
        private static bool _isActive = ParameterIsActiveDefault;
        private static int _biasPercentage = ParameterBiasPercentageLimits.DefaultInt;
        private static int _minAgeSecToExpire = ParameterMinAgeSecToExpireLimits.DefaultInt;

        #endregion

        #region Properties

        public static DnsExperienceNameServerCacheJob Instance {
            get { return _instance; }
        }

        public static bool IsActive {
            get { return _isActive; }
        }

        /// <summary>
        /// Update checks this so that nothing is recorded when the job is disabled or Init has not
        /// run.
        /// </summary>
        public static bool IsActiveWithInstance {
            get { return _isActive && (null != _instance); }
        }

        public string MonitorName {
            get { return "dns-experience-name-server-cache-job"; }
        }

        public string MonitorDescription {
            get {
                return "This displays the current state of the 'DNS-Experience' cache-job." +
                    "<br/>To show a specific name server, apply the 'name=<i>server</i>' to the request." +
                    "<br/>To show all the cached name servers, apply the 'all=1' to the request.";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The dictionary is always created here, whatever createDictionary holds.
        /// </summary>
        protected DnsExperienceNameServerCacheJob(bool createDictionary) : base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true) {
            CreateDictionary();
        }

        public static DnsExperienceNameServerCacheJob Init() {
            return Init(false);
        }

        /// <summary>
        /// The new instance is registered with MonitorQuerySingleton so that GetMonitorResults can
        /// be queried; a second call throws instead of replacing it.
        /// </summary>
        public static DnsExperienceNameServerCacheJob Init(bool createDictionary) {
            lock (_lockStatic) {
                if (null == _instance) {
                    _instance = new DnsExperienceNameServerCacheJob(createDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else {
                    throw new InvalidOperationException("The 'DnsExperienceNameServerCacheJob' has already been instantiated.");
                }
            }

            return _instance;
        }

        /// <summary>
        /// Each parameter's OnSetValue handler copies its new value into the matching static field,
        /// so later calls see the change at once.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters) {
            {
                ConfigParameter param = new ConfigParameter(ParameterBiasPercentage, ParameterBiasPercentageDescription, ParameterBiasPercentageLimits);
                param.OnSetValue += param_OnSetValueBiasPercentage;
                parameters.Add(param);
            }

            {
                var param = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
                param.OnSetValue += param_OnSetValueIsActive;
                parameters.Add(param);
            }

            {
                var param = new ConfigParameter(ParameterMinAgeSecToExpire, ParameterMinAgeSecToExpireDescription, ParameterMinAgeSecToExpireLimits);
                param.OnSetValue += param_OnSetValueMinAgeSecToExpire;
                parameters.Add(param);
            }
        }

        /// <summary>
        /// Sorts in ascending order, so the server with the lowest most recent lookup time comes
        /// first in ChooseBiasedGroupItems.
        /// </summary>
        private static int CompareByLookupTime(DnsExperienceNameServerCacheData data1, DnsExperienceNameServerCacheData data2) {
            return data1.MostRecentLookupTimeMSec.CompareTo(data2.MostRecentLookupTimeMSec);
        }

        private static void param_OnSetValueBiasPercentage(object sender, EventArgs e) {
            _biasPercentage = (sender as ConfigParameter).ValueInt;
        }

        private static void param_OnSetValueIsActive(object sender, EventArgs e) {
            _isActive = (sender as ConfigParameter).ValueBool;
        }

        private static void param_OnSetValueMinAgeSecToExpire(object sender, EventArgs e) {
            _minAgeSecToExpire = (sender as ConfigParameter).ValueInt;
        }

        /// <summary>
        /// Old data is cleaned on every iteration, the first included, but base.DoWork only runs
        /// from the second iteration on; the first iteration always returns true.
        /// </summary>
        public override bool DoWork() {
            bool doWork = true;

            CleanOldData();

            if (!IsFirstIteration) {
                doWork = base.DoWork();
            }

            return doWork;
        }

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
            HtmlWriter htmlWriter = new HtmlWriter();

            MonitorFormat monitorFormat = MonitorFormat.Default;

            bool isAllRequested = false;
            string nameServerRequested = null;

            if (null != parameters) {
                string outValue;

                // "all=1" takes precedence; the "name" key is only read when "all" is missing or
                // is not exactly "1".
                if (parameters.TryGetValue(MonitorParameterAll, out outValue) && string.Equals("1", outValue)) {
                    isAllRequested = true;
                }
                else {
                    if (parameters.TryGetValue(MonitorParameterNameServer, out outValue) && !string.IsNullOrEmpty(outValue)) {
                        nameServerRequested = outValue;
                    }
                }
            }

            // Builds the title suffix from the request, for example
            // "dns-experience-name-server-cache-job:all=1", and nothing is appended when neither
            // key applies.
            htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, string.Format(CultureInfo.InvariantCulture, "{0}{1}",
                MonitorName, isAllRequested ? string.Format(CultureInfo.InvariantCulture, ":{0}=1", MonitorParameterAll) : (null != nameServerRequested) ? string.Format(CultureInfo.InvariantCulture, ":{0}={1}", MonitorParameterNameServer, nameServerRequested) : string.Empty)));
            htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));

            // Count is read once, and this snapshot decides whether any details are written below.
            int countNameServers = Count;

            htmlWriter.TableKeyValueRecord("Count-Name-Servers", countNameServers);

            htmlWriter.TableEnd();

            if (0 < countNameServers) {
                if (isAllRequested || (null != nameServerRequested)) {
                    if (isAllRequested) {
                        htmlWriter.Hr(2);

                        // The lock is held while the whole dictionary is rendered, so Update and
                        // CleanOldData cannot change it mid-enumeration.
                        lock (_lockDictionary) {
                            htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _dictionaryData));
                        }
                    }
                    else {
                        // A server that is not cached gives null here, and then only the count
                        // table is shown.
                        DnsExperienceNameServerCacheData data = this[nameServerRequested];

                        if (null != data) {
                            htmlWriter.Hr(2);
                            htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, data));
                        }
                    }
                }
            }

            htmlWriter.BodyEndHtmlEnd();

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Returns the candidate items reordered so the biased pick comes first, followed by the
        /// remaining name servers in random order, or only the biased pick when onlyPickOne is set.
        /// </summary>
        public List<DnsTraceDataLevelGroupItem> ChooseBiasedGroupItems(IList<DnsTraceDataLevelGroupItem> listItems, bool onlyPickOne) {
            List<DnsTraceDataLevelGroupItem> listChosenNs = new List<DnsTraceDataLevelGroupItem>();

            // A null list counts as empty and yields an empty result.
            int countNs = (null == listItems) ? 0 : listItems.Count;

            if (0 < countNs) {
                if (1 < countNs) {
                    List<DnsExperienceNameServerCacheData> listData = new List<DnsExperienceNameServerCacheData>();

                    Dictionary<string, DnsTraceDataLevelGroupItem> dictNameServer2ItemLookup = new Dictionary<string, DnsTraceDataLevelGroupItem>();

                    DnsExperienceNameServerCacheData data = null;
                    DnsTraceDataLevelGroupItem item;

                    string nameServer;
                    for (int index = 0; index < countNs; index++) {
                        item = listItems[index];

                        // Only NS-type items whose filtered name is non-empty can be chosen; every
                        // other item is dropped from the result.
                        if (AvailableDnsTraceType.NS == item.DnsType) {
                            nameServer = DnsTraceData.FilterTrailingDot(item.Info);

                            if (!string.IsNullOrEmpty(nameServer)) {
                                // A server with no cached entry gets a fresh record used only for
                                // this sort; it is not added to the dictionary.
                                data = this[nameServer] ?? new DnsExperienceNameServerCacheData(nameServer);

                                listData.Add(data);
                                // If a name appears more than once, this map keeps only its last
                                // item, while listData gets one entry per occurrence.
                                dictNameServer2ItemLookup[nameServer] = item;
                            }
                        }
                    }

                    // From here on countNs counts usable NS entries, which can be zero and so give
                    // an empty result even when the input had items.
                    countNs = listData.Count;

                    if (1 <= countNs) {
                        if (2 <= countNs) {
                            listData.Sort(CompareByLookupTime);

                            int biasRand = RandomizeUtility.RandomInt(1, 100, true);
                            // A draw at or below _biasPercentage takes the fastest entry;
                            // otherwise one of the slower entries is picked at random.
                            bool canTakeBest = biasRand <= _biasPercentage;

                            // When the fastest is not taken, the range starts at index 1, because
                            // countNs is at least 2 here; with 4 entries the pick falls in 1..3,
                            // and with 2 entries both bounds are 1, so index 1 is taken without a
                            // draw.
                            int minIndexToChooseFrom = (canTakeBest) ? 0 : Math.Min(countNs - 1, 1);
                            int maxIndexToChooseFrom = (canTakeBest) ? 0 : countNs - 1;

                            int indexToRemove = (minIndexToChooseFrom < maxIndexToChooseFrom) ? RandomizeUtility.RandomInt(minIndexToChooseFrom, maxIndexToChooseFrom, true) : minIndexToChooseFrom;

                            data = listData[indexToRemove];

                            if ((null != data) && dictNameServer2ItemLookup.TryGetValue(data.NameServer, out item)) {
                                listChosenNs.Add(item);
                            }

                            // Every index except the one already chosen is pooled, then drawn one
                            // at a time at random, so the tail is a random shuffle of the other
                            // servers.
                            if (!onlyPickOne) {
                                List<int> listIndexesTaken = new List<int>(countNs);

                                maxIndexToChooseFrom = countNs - 1;

                                for (int index = 0; index <= maxIndexToChooseFrom; index++) {
                                    if (index != indexToRemove) {
                                        listIndexesTaken.Add(index);
                                    }
                                }

                                while (0 < listIndexesTaken.Count) {
                                    // Picks a random position among the indexes left; once one
                                    // remains it is taken directly.
                                    indexToRemove = (1 < listIndexesTaken.Count) ? RandomizeUtility.RandomInt(0, listIndexesTaken.Count, false) : 0;

                                    int originalIndex = listIndexesTaken[indexToRemove];
                                    listIndexesTaken.RemoveAt(indexToRemove);

                                    data = listData[originalIndex];

                                    if ((null != data) && dictNameServer2ItemLookup.TryGetValue(data.NameServer, out item)) {
                                        listChosenNs.Add(item);
                                    }
                                }
                            }
                        }
                        else {
                            // Exactly one usable NS entry is left, so it is returned without any
                            // bias draw.
                            data = listData[0];

                            if (dictNameServer2ItemLookup.TryGetValue(data.NameServer, out item)) {
                                listChosenNs.Add(item);
                            }
                        }
                    }
                }
                else {
                    // A single input item is returned as-is, even when it is not an NS record.
                    listChosenNs.Add(listItems[0]);
                }
            }

            return listChosenNs;
        }

        public static void Update(DnsTraceDataLevelGroupStats stats) {
            if (IsActiveWithInstance) {
                // A failed socket call is recorded as int.MaxValue, the worst possible time, so
                // that server sorts last by lookup time.
                int lookupTimeMSec = (SocketError.Success == stats.SocketErrorCode) ? stats.LookupTimeMSec : int.MaxValue;

                _instance.Update(stats.ServerAddressInput, lookupTimeMSec);
            }
        }

        /// <summary>
        /// Creates the entry on the first sighting of a name server, then updates it with the
        /// current UTC time; both steps run under _lockDictionary.
        /// </summary>
        public void Update(string nameServer, int lookupTimeMSec) {
            if (string.IsNullOrEmpty(nameServer)) {
                return;
            }

            DnsExperienceNameServerCacheData data;

            DateTime utc = DateTime.UtcNow;

            lock (_lockDictionary) {
                if (!_dictionaryData.TryGetValue(nameServer, out data)) {
                    data = new DnsExperienceNameServerCacheData(nameServer);
                    _dictionaryData.Add(nameServer, data);
                }

                data.Update(utc, lookupTimeMSec);
            }
        }

        /// <summary>
        /// Removes entries whose UtcTimestamp is at or before now minus _minAgeSecToExpire; with
        /// 3600 seconds and a start of 12:00, an entry stamped 11:00 or earlier goes. Returns true
        /// only if something was removed.
        /// </summary>
        private bool CleanOldData() {
            int beforeCount = Count;

            // An empty cache returns at once without starting the timer.
            if (0 == beforeCount) {
                return false;
            }

            LoggerTimer lt = new LoggerTimer(Log);
            DateTime utcStart = lt.UtcStartTime;
            DateTime baseline = utcStart.AddSeconds(-_minAgeSecToExpire);

            // Keys are gathered first and removed afterwards, because removing from a Dictionary
            // while it is enumerated throws.
            List<string> listOldKeys = new List<string>(Math.Max(10, beforeCount / 2));

            lock (_lockDictionary) {
                foreach (KeyValuePair<string, DnsExperienceNameServerCacheData> kvp in _dictionaryData) {
                    if (kvp.Value.UtcTimestamp <= baseline) {
                        listOldKeys.Add(kvp.Key);
                    }
                }

                if (0 < listOldKeys.Count) {
                    foreach (string key in listOldKeys) {
                        _dictionaryData.Remove(key);
                    }
                }
            }

            // The number removed is put on the timer so that it is logged when the timer stops.
            lt.Counter = listOldKeys.Count;
            lt.Stop();

            return 0 < lt.Counter;
        }

        #endregion
    }
}
