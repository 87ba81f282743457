/*
 * Feeds glimpse-site blacklist entries from the database into a compressed delta/full feeder file
 * and, in processes that read that file, sorts the loaded entries into per-scope containers that
 * decide whether a request's user agent or IP address is blacklisted. AddParameters registers
 * config parameters whose set-callbacks write static fields, Init creates the single instance, and
 * Initialize copies those statics into the instance before the base job starts. When writing,
 * DoWorkWritingQuery loads either a change-date window plus deleted ids (delta) or rows with
 * status 0 (full), and DoWorkWriting sends official full feeds to servers. When reading,
 * DoWorkReading rebuilds the containers after each load, and IsMatch and the 'ua' monitor page
 * read them.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Data;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Singleton feeder job whose entries are keyed by an Int32 id; besides the base dictionary it
    /// keeps the entries split by the scope they apply to (system, system division, client,
    /// division, glimpse site).
    /// </summary>
    public class FeederGlimpseSiteBlacklistEntryJob : DictionaryDeltaFullFeederJob<Int32, FeederGlimpseSiteBlacklistEntry>
    {
        public const string ClassName = "FeederGlimpseSiteBlacklistEntryJob";
        private const string FeederJobType = "GlimpseSiteBlacklistEntry";
        /// <summary>
        /// Ends in .gz, which matches the constructor setting IsCompressed to true.
        /// </summary>
        private const string FeederFileName = "feeder_glimpse_site_blacklist_entry.dat.gz";
        /// <summary>
        /// Monitor query key; when present, GetMonitorResults shows the user-agent match page
        /// instead of the base output.
        /// </summary>
        private const string MonitorParameterUserAgent = "ua";
        /// <summary>
        /// Set by AddParameters and indexed by UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc;
        /// the parameters those two methods index are only added when AddParameters runs with
        /// isHost false.
        /// </summary>
        private static ConfigParameterContainer _parameters = null;

        /// <summary>
        /// Names are built from FeederJobType, so this one becomes
        /// "LastDeltaFeedGlimpseSiteBlacklistEntryUtc" and the delta run-frequency one becomes
        /// "RunFreqSecDeltaGlimpseSiteBlacklistEntry".
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Describes the 'ua' search field that CreateAdditionalTableRecordsForSearchOnClick adds
        /// to the monitor page.
        /// </summary>
        private static readonly MonitorParameter MonitorParameterUserAgentObject = new MonitorParameter(MonitorParameterUserAgent, "User-Agent", MonitorParameter.DataType.String, null, 200, true, false);

        /// <summary>
        /// Static holders start at the base defaults and are overwritten by the OnSetValue
        /// callbacks in AddParameters; Initialize copies them into the instance.
        /// </summary>
        private static Int32 _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        private static Int32 _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static Int32 _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// These remain DateTime.MinValue unless a config value is set; Initialize passes them
        /// through ChangeDateLimits.Validate before use.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Assigned once by Init; null until then.
        /// </summary>
        private static FeederGlimpseSiteBlacklistEntryJob _instance = null;

        /// <summary>
        /// Serializes Init so two concurrent callers cannot both create an instance.
        /// </summary>
        private static Object _lockGlimpseSite = new Object();

        /// <summary>
        /// Scope containers keyed by the entry's ObjectId (client id, division id, glimpse site
        /// id); each is null when no entry of that scope exists, and all are replaced together by
        /// UpdateContainers.
        /// </summary>
        private Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> _dictionaryBlacklistEntriesClient = null;
        private Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> _dictionaryBlacklistEntriesDivision = null;
        private Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> _dictionaryBlacklistEntriesGlimpseSite = null;

        /// <summary>
        /// Both are resolved in Initialize; the division job is required there, while the machine
        /// job may be null and is checked before use.
        /// </summary>
        private FeederDivisionJob _feederDivisionJob = null;
        private FeederMachineJob _feederMachineJob = null;

        /// <summary>
        /// Guards the scope containers and their counts as one unit, shared by UpdateContainers,
        /// IsMatch and GetMonitorContentKeyValueRecords.
        /// </summary>
        private Object _lockContainers = new Object();
        private Int32 _countEntriesSystem = 0;
        private Int32 _countEntriesSystemDivision = 0;
        private Int32 _countEntriesClient = 0;
        private Int32 _countEntiresDivision = 0;
        private Int32 _countEntriesGlimpseSite = 0;
        /// <summary>
        /// Flat lists for entries that apply to the whole system and to the system division; null
        /// when there are none.
        /// </summary>
        private List<FeederGlimpseSiteBlacklistEntry> _listBlacklistEntriesSystem = null;
        private List<FeederGlimpseSiteBlacklistEntry> _listBlacklistEntriesSystemDivision = null;

        #region Constructors

        /// <summary>
        /// Protected so instances come only from Init; the file name given to the base is the
        /// compressed .gz file.
        /// </summary>
        protected FeederGlimpseSiteBlacklistEntryJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            this.IsCompressed = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns null until Init has run.
        /// </summary>
        public static FeederGlimpseSiteBlacklistEntryJob Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The {1} placeholder is filled with "\n" so each sentence starts on its own line.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.{1}"
                                                    + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.{1}"
                                                    + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType, "\n");
            }
        }

        public override string MonitorName
        {
            get { return "glimpse-site-blacklist-entry"; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before Init/Initialize for the statics to hold configured values; with isHost
        /// true only the max-cached-metrics parameter is registered, so the run frequencies and
        /// feed dates keep their defaults.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                // Each callback copies the parameter's new value into the matching static field
                // whenever that parameter is set.
                parameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                // The date parameters are internal inputs defaulting to DateTime.MinValue; after a
                // run, UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc write into them.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Internal);
                parameter.OnSetValue += (sender, e) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Internal);
                parameter.OnSetValue += (sender, e) =>
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Internal);
                parameter.OnSetValue += (sender, e) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) =>
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Same as the two-argument overload with useConnectionWithDictionary false.
        /// </summary>
        public static FeederGlimpseSiteBlacklistEntryJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// A second call throws SingletonAlreadyInitializedException, so registration with the
        /// monitor singleton happens once.
        /// </summary>
        public static FeederGlimpseSiteBlacklistEntryJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockGlimpseSite)
            {
                if (_instance == null)
                {
                    _instance = new FeederGlimpseSiteBlacklistEntryJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// A null parameter map or one without a 'ua' key falls through to the base; a 'ua' key,
        /// even with an empty value, selects the user-agent page.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            string userAgent;

            if (parameters == null || !parameters.TryGetValue(MonitorParameterUserAgent, out userAgent))
            {
                return base.GetMonitorResults(parameters, responseContext);
            }

            return this.GetUserAgentMonitorContent(userAgent);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// With a connection (the writing side), the stored dates are validated and the run
        /// frequencies applied; without one, only MaxCachedMetrics is copied. The division job must
        /// already exist or SingletonNotInitializedException is thrown, and base.Initialize runs
        /// last so it sees the values assigned here.
        /// </summary>
        protected override void Initialize()
        {
            this.MaxCachedMetrics = _maxCachedMetricsStatic;

            if (this.UseConnection)
            {
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                this.LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                this.LastFullFeedUtc = _lastFullFeedUtcStatic;
                this.MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                this.RunFreqSecDelta = _runFreqSecDeltaStatic;
                this.RunFreqSecFull = _runFreqSecFullStatic;
            }

            _feederMachineJob = FeederMachineJob.Instance;

            _feederDivisionJob = FeederDivisionJob.Instance;
            if (_feederDivisionJob == null)
            {
                throw new SingletonNotInitializedException("FeederDivisionJob");
            }

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // Supplies the file header for this feed; the byte argument is passed to
            // DeltaFullFeederFileHeader unchanged.
            return new DeltaFullFeederFileHeader((byte)2);
        }

        protected override bool DoWorkWriting()
        {
            // When the machine-job validation fails, nothing is written and false is returned.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // Only when the base reports an official full feed, and a machine job exists, is the
            // output file sent to the servers.
            bool wasOfficialFullFeed = base.DoWorkWriting();
            if (wasOfficialFullFeed && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(this.DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.LogServersRealUser);
            }

            return wasOfficialFullFeed;
        }

        /// <summary>
        /// Delta runs query a window on ChangeDate and add deleted ids; full runs query rows with
        /// StatusTypeId 0. Both add each row through this.Add and track the newest change date so
        /// the next delta can resume from it.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = this.CurrentIsDelta;

            ILogger log = this.Log;
            LoggerTimer logTimer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

            IDbConnection con = this.Connection;

            MivoRia.Hawk.Common.DataObjectsEF.IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 300);
            var query = dataContext.GlimpseSiteBlacklistEntry;


            FeederGlimpseSiteBlacklistEntry value;
            IQueryable<GlimpseSiteBlacklistEntry> list;
            DateTime maxChangeDateUtc = DateTime.MinValue;
            // Upper end of the delta window, a buffer past the run's start time.
            DateTime utcQueryEnd = logTimer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            DateTime maxDeletedRecordChangeDate = DateTime.MinValue;
            // Lower end of the delta window, reaching back a buffer before the last stored change
            // date; for example, a stored 10:00:00 and a buffer of B seconds start the window at
            // 10:00:00 minus B.
            DateTime maxChangeDatePrevUtcPlusBuffer = this.MaxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);
            List<Int64> objectIds = null;
            // Set only by delta rows; deleted ids found below do not set it.
            Boolean refreshFullFeed = false;


            if (isDelta)
            {
                // The delta query applies no status filter, so rows of any status changed within
                // the window are fed, whereas the full query keeps only StatusTypeId 0.
                list = query.Where(q => q.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && q.ChangeDate < utcQueryEnd);
            }
            else
            {
                list = query.Where(q => q.StatusTypeId == 0);
            }

            // Each row becomes a feeder entry; maxChangeDateUtc ends as the largest ChangeDate
            // seen, or MinValue when no rows came back.
            foreach (GlimpseSiteBlacklistEntry glimpseSiteBlacklistEntry in list)
            {
                if (isDelta)
                {
                    refreshFullFeed = true;
                }

                value = new FeederGlimpseSiteBlacklistEntry(glimpseSiteBlacklistEntry);

                this.Add(value);

                if (value.ChangeDate > maxChangeDateUtc)
                {
                    maxChangeDateUtc = value.ChangeDate;
                }
            }

            if (isDelta)
            {
                // Deleted objects of type GlimpseSite within the same window are added as entries
                // built from their id alone; the Int64 id is cast to Int32.
                objectIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.GlimpseSite, con, log, ref maxDeletedRecordChangeDate, true);

                if (objectIds != null)
                {
                    foreach (Int64 id in objectIds)
                    {
                        value = new FeederGlimpseSiteBlacklistEntry((Int32)id);

                        this.Add(value);
                    }
                }
            }

            // Only update the changedate and lastfeedutc when there is at least 1 record is added to the feeder-full file OR
            // the changedate may be updated and a full feed is requested.

            if (0 < this.CountList && (!isDelta || refreshFullFeed))
            {
                // Skips storing MinValue, and the stored value is capped at the run's start time,
                // so a row dated 12:05 in a run started at 12:00 stores 12:00. A delta that found
                // only deletions does not reach this block, so its dates stay unchanged.
                if (!maxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    this.UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logTimer.UtcStartTime, maxChangeDateUtc));
                }

                this.UpdateLastFeedUtc(isDelta);

                // Records the number of entries for the timer's log line.
                logTimer.Counter = this.CountList;
            }

            logTimer.Stop();
        }

        /// <summary>
        /// Containers are rebuilt only when a read completes in a process without a connection, the
        /// reading side.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool done = base.DoWorkReading();

            if (done && !this.UseConnection)
            {
                this.UpdateContainers();
            }

            return done;
        }

        /// <summary>
        /// The base job reads each entry's change date through this.
        /// </summary>
        protected override DateTime GetChangeDate(FeederGlimpseSiteBlacklistEntry value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// The monitor id arrives as Int64 and is cast to Int32 for the dictionary lookup.
        /// </summary>
        protected override Object GetMonitorItem(Int64 id)
        {
            return this[(Int32)id];
        }

        /// <summary>
        /// Appends the per-scope counts after the base records; reading them under _lockContainers
        /// keeps them from mixing old and new values while UpdateContainers swaps.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();

            html.Append(base.GetMonitorContentKeyValueRecords(format));

            lock (_lockContainers)
            {
                html.TableKeyValueRecord("Count-Entries-System", _countEntriesSystem);
                html.TableKeyValueRecord("Count-Clients", _dictionaryBlacklistEntriesClient != null ? _dictionaryBlacklistEntriesClient.Count : 0);
                html.TableKeyValueRecord("Count-Entries-Client", _countEntriesClient);
                html.TableKeyValueRecord("Count-Divisions", _dictionaryBlacklistEntriesDivision != null ? _dictionaryBlacklistEntriesDivision.Count : 0);
                html.TableKeyValueRecord("Count-Entries-Division", _countEntiresDivision);
                html.TableKeyValueRecord("Count-Glimpse-Sites", _dictionaryBlacklistEntriesGlimpseSite != null ? _dictionaryBlacklistEntriesGlimpseSite.Count : 0);
                html.TableKeyValueRecord("Count-Entries-Glimpse-Site", _countEntriesGlimpseSite);
            }

            return html.ToString();
        }

        /// <summary>
        /// Adds the 'ua' search field to the monitor's search form.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameterUserAgentObject.CreateTableRecordForSearchOnClick(false, null);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Checks scopes in order and stops at the first hit: system list, the site's own entries,
        /// then, if DivisionId &gt; 0, that division's entries and its parent client's entries,
        /// otherwise the system-division list. For example, a site with DivisionId 0 checks system,
        /// site and system-division; one with DivisionId 7 checks system, site, division 7 and that
        /// division's client.
        /// </summary>
        public bool IsMatch(FeederGlimpseSite glimpseSite, string userAgent, System.Net.IPAddress addr)
        {
            bool isMatch = false;

            List<FeederGlimpseSiteBlacklistEntry> entries;

            // The address is converted once, outside the lock, and reused for every IP comparison.
            IPAddressStruct ips = new IPAddressStruct(addr);

            lock (_lockContainers)
            {
                isMatch = IsMatch(_listBlacklistEntriesSystem, userAgent, ips);

                if (!isMatch)
                {
                    if (_dictionaryBlacklistEntriesGlimpseSite != null &&
                        _dictionaryBlacklistEntriesGlimpseSite.TryGetValue(glimpseSite.Id, out entries))
                    {
                        isMatch = IsMatch(entries, userAgent, ips);
                    }
                }

                if (!isMatch)
                {
                    Int32 divisionId = glimpseSite.DivisionId;
                    if (0 < divisionId)
                    {
                        // division:

                        if (_dictionaryBlacklistEntriesDivision != null &&
                            _dictionaryBlacklistEntriesDivision.TryGetValue(divisionId, out entries))
                        {
                            isMatch = IsMatch(entries, userAgent, ips);
                        }

                        // client (covers all divisions belonging to it except 0) with the exception of division 0 which is an actual division under the client,
                        // but it is considered special as it is the division which applies to the entire system, and thus must be matched by system_division:

                        if (!isMatch && _dictionaryBlacklistEntriesClient != null && _feederDivisionJob != null)
                        {
                            FeederDivision division = _feederDivisionJob[divisionId];
                            // Client entries apply only when the division is known to the division
                            // job and IsParentClient is set; the division's ObjectId is used as
                            // the client key.
                            if (division != null && division.IsParentClient && _dictionaryBlacklistEntriesClient.TryGetValue((Int32)division.ObjectId, out entries))
                            {
                                isMatch = IsMatch(entries, userAgent, ips);
                            }
                        }
                    }
                    else
                    {
                        isMatch = IsMatch(_listBlacklistEntriesSystemDivision, userAgent, ips);
                    }
                }
            }

            return isMatch;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the dictionary on first use with capacity 101 and returns it through ref, so the
        /// caller's local picks it up; entries are grouped in per-key lists by ObjectId cast to
        /// Int32, and duplicates are kept.
        /// </summary>
        private static void AddToContainer(FeederGlimpseSiteBlacklistEntry entry, ref Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> dictionaryEntries)
        {
            Int32 id = (Int32)entry.ObjectId;

            if (dictionaryEntries == null)
            {
                dictionaryEntries = new Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>>(101);
            }

            List<FeederGlimpseSiteBlacklistEntry> entries;

            if (!dictionaryEntries.TryGetValue(id, out entries))
            {
                entries = new List<FeederGlimpseSiteBlacklistEntry>();
                dictionaryEntries[id] = entries;
            }

            entries.Add(entry);
        }

        /// <summary>
        /// Returns false for a null or empty list and stops at the first matching entry; entries
        /// whose BlacklistType is neither UserAgent nor IPAddress never match.
        /// </summary>
        private static bool IsMatch(List<FeederGlimpseSiteBlacklistEntry> listEntries, string userAgent, IPAddressStruct addr)
        {
            int count = listEntries?.Count ?? 0;

            if (count == 0)
            {
                return false;
            }

            bool isMatch = false;

            for (int i = 0; i < count && !isMatch; i++)
            {
                FeederGlimpseSiteBlacklistEntry entry = listEntries[i];

                switch (entry.BlacklistType)
                {
                    case AvailableGlimpseSiteBlacklistType.UserAgent:
                        {
                            isMatch = entry.IsMatchUserAgent(userAgent);
                            break;
                        }
                    case AvailableGlimpseSiteBlacklistType.IPAddress:
                        {
                            isMatch = entry.IsMatchIPAddress(addr);
                            break;
                        }
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Stores the current feed time in the delta or full last-feed parameter, depending on
        /// which run finished.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = this.CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = this.CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Sets both the instance value that the next delta query's window starts from and the
        /// config parameter that holds it.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            this.MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Builds new containers into locals while holding the base's _lockDictionary, then
        /// publishes them under _lockContainers, so the two locks are never held together and
        /// readers see either all old or all new containers. Entries of any other ObjectType are
        /// counted by the timer but placed in no container.
        /// </summary>
        private void UpdateContainers()
        {
            LoggerTimer logTimer = new LoggerTimer(this.Log);

            List<FeederGlimpseSiteBlacklistEntry> listSystem = null;
            List<FeederGlimpseSiteBlacklistEntry> listSystemDivision = null;
            Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> dictClient = null;
            Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> dictDivision = null;
            Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> dictGlimpseSite = null;
            FeederGlimpseSiteBlacklistEntry entry;

            Int32 countEntriesSystem = 0;
            Int32 countEntriesSystemDivision = 0;
            Int32 countEntriesClient = 0;
            Int32 countEntriesDivision = 0;
            Int32 countEntriesGlimpseSite = 0;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (KeyValuePair<Int32, FeederGlimpseSiteBlacklistEntry> pair in _dictionary)
                    {
                        entry = pair.Value;

                        logTimer.Counter++;

                        switch (entry.ObjectType)
                        {
                            case AvailableObjectType.System:
                                {
                                    if (listSystem == null)
                                    {
                                        listSystem = new List<FeederGlimpseSiteBlacklistEntry>();
                                    }

                                    listSystem.Add(entry);
                                    countEntriesSystem++;
                                    break;
                                }

                            case AvailableObjectType.SystemDivision:
                                {
                                    if (listSystemDivision == null)
                                    {
                                        listSystemDivision = new List<FeederGlimpseSiteBlacklistEntry>();
                                    }

                                    listSystemDivision.Add(entry);
                                    countEntriesSystemDivision++;
                                    break;
                                }

                            case AvailableObjectType.UtilityClient:
                                {
                                    AddToContainer(entry, ref dictClient);
                                    countEntriesClient++;
                                    break;
                                }

                            case AvailableObjectType.UtilityDivision:
                                {
                                    AddToContainer(entry, ref dictDivision);
                                    countEntriesDivision++;
                                    break;
                                }

                            case AvailableObjectType.GlimpseSite:
                                {
                                    AddToContainer(entry, ref dictGlimpseSite);
                                    countEntriesGlimpseSite++;
                                    break;
                                }
                        }
                    }
                }
            }

            // Swaps every container and count in one locked step; the previous containers are
            // dropped, not merged.
            lock (_lockContainers)
            {
                _countEntiresDivision = countEntriesDivision;
                _countEntriesClient = countEntriesClient;
                _countEntriesGlimpseSite = countEntriesGlimpseSite;
                _countEntriesSystem = countEntriesSystem;
                _countEntriesSystemDivision = countEntriesSystemDivision;
                _dictionaryBlacklistEntriesClient = dictClient;
                _dictionaryBlacklistEntriesDivision = dictDivision;
                _dictionaryBlacklistEntriesGlimpseSite = dictGlimpseSite;
                _listBlacklistEntriesSystem = listSystem;
                _listBlacklistEntriesSystemDivision = listSystemDivision;
            }

            // update the suffix:
            logTimer.Suffix = string.Format(CultureInfo.InvariantCulture, "system={0}, system_division={1}, client={2}, division={3}, glimpse_site={4}", countEntriesSystem, countEntriesSystemDivision, countEntriesClient, countEntriesDivision, countEntriesGlimpseSite);

            // log the results:
            logTimer.Stop();
        }

        /// <summary>
        /// Always renders HTML, listing entries from every scope whose user-agent pattern matches
        /// the given string, or "No matches".
        /// </summary>
        private string GetUserAgentMonitorContent(string ua)
        {
            HtmlWriter html = new HtmlWriter();

            // Title
            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, MonitorQuerySingleton.GetMonitorAnchor(this) + ":ua=" + ua));

            IEnumerable<FeederGlimpseSiteBlacklistEntry> entriesMatch = this.GetAllMatchingEntries(ua);

            // The match sequence is lazy, so it is enumerated once by Any and again by the foreach
            // below.
            if (entriesMatch.Any())
            {
                html.Bold("Notes:").Ul().
                     Li("The Object-Type: '" + AvailableObjectType.System + "' indicates the entry applies to the entire system.").
                     Li("The Object-Type: '" + AvailableObjectType.SystemDivision + "' indicates the entry applies only to the system division.").
                     UlEnd().Hr();

                //Matching results
                html.Bold("Matches:").Table().
                Tr().
                    Th("ID").Th("Regex").Th("Object-Type").Th("Object-ID").
                TrEnd();

                foreach (FeederGlimpseSiteBlacklistEntry e in entriesMatch)
                {
                    html.Tr().
                       Td(e.Id).Td(e.Name).Td(e.ObjectType).Td(e.ObjectId > 0 ? e.ObjectId.ToString() : string.Empty).
                    TrEnd();
                }

                html.TableEnd();
            }
            else
            {
                html.Span("No matches");
            }

            return html.BodyEndHtmlEnd().ToString();
        }

        /// <summary>
        /// Concatenates matches in scope order: system, system division, client, division, glimpse
        /// site. The container fields are read when this is called, but the list scans run only
        /// when the result is enumerated.
        /// </summary>
        private IEnumerable<FeederGlimpseSiteBlacklistEntry> GetAllMatchingEntries(string ua)
        {
            IEnumerable<FeederGlimpseSiteBlacklistEntry> matches;

            matches = this.GetMatchingEntries(ua, _listBlacklistEntriesSystem, AvailableObjectType.System)
                         .Concat(this.GetMatchingEntries(ua, _listBlacklistEntriesSystemDivision, AvailableObjectType.SystemDivision))
                         .Concat(this.GetMatchingEntries(ua, _dictionaryBlacklistEntriesClient, AvailableObjectType.UtilityClient))
                         .Concat(this.GetMatchingEntries(ua, _dictionaryBlacklistEntriesDivision, AvailableObjectType.UtilityDivision))
                         .Concat(this.GetMatchingEntries(ua, _dictionaryBlacklistEntriesGlimpseSite, AvailableObjectType.GlimpseSite));

            return matches;
        }

        /// <summary>
        /// Walks the dictionary at once, chaining one lazy per-list sequence for each key; a null
        /// dictionary yields an empty sequence.
        /// </summary>
        private IEnumerable<FeederGlimpseSiteBlacklistEntry> GetMatchingEntries(string ua, Dictionary<Int32, List<FeederGlimpseSiteBlacklistEntry>> entriesDict, AvailableObjectType objectType)
        {
            IEnumerable<FeederGlimpseSiteBlacklistEntry> matches = Enumerable.Empty<FeederGlimpseSiteBlacklistEntry>();

            if (entriesDict != null)
            {
                foreach (KeyValuePair<Int32, List<FeederGlimpseSiteBlacklistEntry>> pair in entriesDict)
                {
                    matches = matches.Concat(this.GetMatchingEntries(ua, pair.Value, objectType, pair.Key));
                }
            }

            return matches;
        }

        /// <summary>
        /// Iterator that yields entries whose IsMatchUserAgent accepts ua; a null sequence yields
        /// nothing, and nothing runs until it is enumerated.
        /// </summary>
        private IEnumerable<FeederGlimpseSiteBlacklistEntry> GetMatchingEntries(string ua, IEnumerable<FeederGlimpseSiteBlacklistEntry> entries, AvailableObjectType objectType, Int32? id = null)
        {
            if (entries != null)
            {
                foreach (FeederGlimpseSiteBlacklistEntry entry in entries)
                {
                    if (entry.IsMatchUserAgent(ua))
                    {
                        yield return entry;
                    }
                }
            }
        }
        #endregion
    }
}
