using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// The manager and owner of the <see cref="FeederInactiveDeletedDataJob"/> dictionaries.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class FeederInactiveDeletedDataJob : DictionaryFeederJob<byte, FeederInactiveDeletedData>
    {
        #region Constants

        /// <summary>
        /// The public name of the class/singleton object.
        /// </summary>
        public const string ClassName = "FeederInactiveDeletedDataJob";

        private const string FeederFileName = "feeder_inactive_deleted_data.dat.gz";

        /// <summary>
        /// Run frequency: twice a day.
        /// </summary>
        private const int HalfDayInSec = 12 * 60 * 60;

        /// <summary>
        /// Any period of looking back for any purpose here is the max inactive change date/deleted age, plus this add value (to allow for extending).
        /// </summary>
        private const int MaxLookbackDaysExtentOffset = 7;

        /// <summary>
        /// Hard code the max ever keepage for real user tests to 90 days.
        /// </summary>
        private const int MaxLookbackDaysToKeepForDeletedRealUser = 90;

        /// <summary>
        /// Hard code the max ever keepage for synthetic tests to 1100 days.
        /// </summary>
        private const int MaxLookbackDaysToKeepForDeletedSynthetic = 1100;

        /// <summary>
        /// Parameter member, number (any).
        /// </summary>
        private const string MonitorParameterSubId = "id";

        /// <summary>
        /// Drives the search box rendered on the monitor page for the id parameter.
        /// </summary>
        private static readonly MonitorParameter MonitorParameterSubIdObject = new MonitorParameter(MonitorParameterSubId, "ID (any object)", MonitorParameter.DataType.Number);

        #endregion

        #region Fields

        /// <summary>
        /// The singleton instance of the class - it's a singleton, even though other instances can be created (for testing).
        /// </summary>
        private static FeederInactiveDeletedDataJob _instance;
        private static readonly object _lockSynthetic = new object();


        /// <summary>
        /// The last/current utc time (iso rounded) of the entire job run, when this data object was new'ed.
        /// </summary>
        private DateTime _utcNow;

        /// <summary>
        /// The new FeederInactiveDeletedData data object that is populated and to be added to 'dictionary' as a result of running the job.
        /// </summary>
        private FeederInactiveDeletedData _inactiveDeletedDataNew;

        /// <summary>
        /// A reference to the Machine feeder job singleton (may be null).
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion

        #region Properties

        /// <summary>
        /// The class instance (static).  Warning: It may be null.
        /// </summary>
        public static FeederInactiveDeletedDataJob Instance
        {
            // Null until Init has been called.
            get { return _instance; }
        }

        #endregion

        #region Overridden Properties from MonitorQuery

        /// <summary>
        /// Url name for this monitor.
        /// </summary>
        public override string MonitorName => "inactive-deleted-data";

        /// <summary>
        /// Description of this monitor.
        /// </summary>
        // ReSharper disable once PossibleNullReferenceException
        public override string MonitorDescription
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(CultureInfo.InvariantCulture, "Displays the {0} feeder totals." +
                                                              "\nUse the parameter '{1}' to view the current dictionary counts in memory, and checks each dictionary for the existence of the entered id.",
                    "InactiveDeletedData", MonitorParameterSubId);

                return sb.ToString();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected constructor for creating.
        /// </summary>
        /// <param name="useConnection">Whether or not to use a database connection.</param>
        /// <param name="useConnectionWithDictionary">Not used.</param>
        protected FeederInactiveDeletedDataJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Compression matches the .gz file name, and the half day frequency gives the two runs
            // a day.
            IsCompressed = true;
            RunFrequencySec = HalfDayInSec;
            PreventDefaultSearching = true;
        }

        /// <summary>
        /// Create the singleton.
        /// </summary>
        public static FeederInactiveDeletedDataJob Init(bool useConnection)
        {
            // Passes false for the dictionary connection flag.
            return Init(useConnection, false);
        }

        /// <summary>
        /// Create the singleton.
        /// </summary>
        public static FeederInactiveDeletedDataJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock keeps two callers from both creating the singleton; any second call throws,
            // whatever its arguments.
            lock (_lockSynthetic)
            {
                if (_instance == null)
                {
                    _instance = new FeederInactiveDeletedDataJob(useConnection, useConnectionWithDictionary);
                    // Registration is what makes the monitor page reachable under MonitorName.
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
        /// Initialize members that have to be accessed after singleton instance created.
        /// </summary>
        protected override void Initialize()
        {
            // The machine job reference is captured once here, before the base initialization, so
            // FeederMachineJob must be initialized before this job or the file is never sent to
            // any server.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        #endregion

        #region File Methods - Create Header

        /// <summary>
        /// Creates the default Data Object.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(5);
        }

        #endregion

        #region Feeder Job Methods

        /// <summary>
        /// Writing handler, not Reading.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            // When validation fails the file is neither written nor sent, and the previous data in
            // memory stays in place.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) return false;

            bool success = base.DoWorkWriting();

            // The file is written locally even when there is no machine job; it is only
            // distributed after a successful write.
            if (success && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
                    FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }

            return success;
        }

        /// <summary>
        /// Queries the database.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            LoggerTimer logTimer = new LoggerTimer(Log);
            // Every loader measures its window from this one timestamp, so all seven dictionaries
            // in one run cover the same moment, even if the queries take a long time.
            _utcNow = logTimer.UtcStartTime;
            // A fresh object is filled by the loaders below and only added once all of them have
            // run, so readers of this[0] never see a partly loaded set.
            _inactiveDeletedDataNew = new FeederInactiveDeletedData(_utcNow);

            LoadRecentDeletedGlimpseSiteIds();
            LoadRecentDeletedTestIds();

            LoadRecentInactiveGlimpseIds();
            LoadRecentInactiveClientIds();
            LoadRecentInactiveDivisionIds();
            LoadRecentInactiveProductIds();
            LoadRecentInactiveTestIds();

            // since synthetic, the object is fully complete at this point, so add it...

            Add(_inactiveDeletedDataNew);

            // The counter records the number of data objects held, not the number of ids loaded.
            logTimer.Counter = CountList;
            logTimer.Stop();
        }

        #endregion

        #region Monitoring Methods

        /// <summary>
        /// Will format all results to the resquestor in HTML format.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter html = new HtmlWriter();
            var monitorFormat = (MonitorFormat) responseContext.Format;

            long id = 0;

            // A missing or unparseable id leaves the value at 0, since TryParse writes 0 on
            // failure.
            if (parameters != null && parameters.ContainsKey(MonitorParameterSubId)) long.TryParse(parameters[MonitorParameterSubId], out id);

            // The single data object is always read from key 0; the title shows the id and the
            // anchor only when it exists.
            var inactiveDeletedData = this[0];
            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, $"{(inactiveDeletedData != null ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName)}{(inactiveDeletedData != null ? $":{id}" : string.Empty)}"));

            // The search box is always rendered, even when no data has been loaded yet.
            html.Append(MonitorParameter.CreateScriptForSearchOnClick(this)).Append(MonitorParameterSubIdObject.CreateTableRecordForSearchOnClick(true)).Hr();

            if (inactiveDeletedData != null)
            {
                html.Append(inactiveDeletedData.GetMonitorHeader(monitorFormat));

                html.Append(inactiveDeletedData.GetMonitorContent(monitorFormat, id));

                html.Append(inactiveDeletedData.GetMonitorFooter(monitorFormat));

                html.Hr();
            }

            // The base monitor content is appended whether or not data exists.
            html.Append(GetMonitorContent(monitorFormat));

            html.BodyEndHtmlEnd();

            return html.ToString();
        }

        /// <summary>
        /// Will retrieve the associated data object from the dictionary, if provided, otherwise, the current instance, based on the id key provided.  Currently used for monitoring and for unit test.
        /// </summary>
        /// <param name="id">The key that provides the associated data object in the dictionary.</param>
        protected override object GetMonitorItem(long id)
        {
            // The cast to byte is unchecked and wraps rather than failing, so an id of 256 looks
            // up key 0 and an id of -1 looks up key 255; only key 0 is ever read by the query
            // methods here.
            return this[(byte) id];
        }

        #endregion

        #region Data Object Query Methods

        /// <summary>
        /// Utility to find whether the client is marked as inactive.
        /// </summary>
        public bool IsClientInactive(int clientId)
        {
            // Before the first run completes there is no object under key 0, so every id reads as
            // active.
            bool isInactive = false;

            var inactiveDeletedData = this[0];
            if (inactiveDeletedData != null)
                isInactive = inactiveDeletedData.IsClientInactive(clientId);

            return isInactive;
        }

        /// <summary>
        /// Utility to find whether the division is marked as inactive.
        /// </summary>
        public bool IsDivisionInactive(int divisionId)
        {
            bool isInactive = false;

            var inactiveDeletedData = this[0];
            if (inactiveDeletedData != null)
                isInactive = inactiveDeletedData.IsDivisionInactive(divisionId);

            return isInactive;
        }

        /// <summary>
        /// Utility to find whether the division is marked as inactive.
        /// </summary>
        public int? GetInactiveDivisionClientId(int divisionId)
        {
            int? inactiveClientId = null;

            // A division that the division feeder still knows wins over the inactive data: a
            // parent-client division returns its object id, any other known division returns null,
            // and the inactive dictionary is consulted only when the feeder has no entry or no
            // instance.
            var feederDivision = FeederDivisionJob.Instance?[divisionId];
            if (feederDivision != null && feederDivision.IsParentClient)
            {
                // this is a client parent inactive, so return it as such
                inactiveClientId = (int) feederDivision.ObjectId;
            }

            if (feederDivision == null)
            {
                // only look in the inactive dictionary if the feeder didn't find otherwise
                var inactiveDeletedData = this[0];
                if (inactiveDeletedData != null)
                    inactiveClientId = inactiveDeletedData.GetInactiveDivisionClientId(divisionId);
            }

            return inactiveClientId;
        }

        /// <summary>
        /// Return complete set of inactive client ids
        /// Be careful about catching exceptions and doing nothing since this is calling a dictionary property and is prone to NPE
        /// </summary>
        /// <returns></returns>
        public HashSet<int> GetInactiveClientSet() =>
            this[0]?.DictionaryInactiveClientIds?.Keys != null ? new HashSet<int>(this[0].DictionaryInactiveClientIds.Keys) : null;

        /// <summary>
        /// Returns the entire dictionary of inactive division ids and their client ids
        /// Don't wrap in try catch since this is used in validation by catching NPE exceptions and logging faulty data.
        /// </summary>
        /// <returns></returns>
        public List<(int DivisionId, int ClientId)> GetInactiveDivisionToClientTuple() => this[0]?.DictionaryInactiveDivisionIds?.Select(x => (x.Key, x.Value)).ToList();

        /// <summary>
        /// Utility to find whether the glimpse site is marked as deleted or inactive.
        /// </summary>
        public bool IsGlimpseSiteDeleted(int siteId, out bool isInactive)
        {
            bool isDeleted = false;

            var inactiveDeletedData = this[0];
            isInactive = false;
            if (inactiveDeletedData != null)
            {
                isDeleted = inactiveDeletedData.IsGlimpseSiteDeleted(siteId);
                // Deleted takes precedence: the inactive check runs only when the site is not
                // deleted, so both results are never true together.
                if (!isDeleted)
                    isInactive = inactiveDeletedData.IsGlimpseSiteInactive(siteId);
            }

            return isDeleted;
        }

        /// <summary>
        /// Utility to find whether the Test is marked as deleted or inactive.
        /// </summary>
        public bool IsTestDeleted(long testId, FeederTestFlyweight testFlyweight, out bool isInactive)
        {
            bool isDeleted = false;

            var inactiveDeletedData = this[0];
            isInactive = false;
            if (inactiveDeletedData != null)
            {
                isDeleted = inactiveDeletedData.IsTestDeleted(testId);
                // As for sites, the inactive check runs only for tests that are not deleted, and
                // the flyweight is passed through only to that check.
                if (!isDeleted)
                    isInactive = inactiveDeletedData.IsTestInactive(testId, testFlyweight);
            }

            return isDeleted;
        }

        #endregion

        #region Database Query Methods

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadRecentInactiveClientIds()
        {
            var log = Log;
            LoggerTimer logTimer = new LoggerTimer(log);
            // The window is exclusive at both ends and stops seven days before now; for example,
            // with a 90 day maximum and a run at day 100, only changes strictly between day 3 and
            // day 93 are read.
            int inactiveChangeDateAgeInDays = ReportFeederTestFlyweightJob.MaxInactiveChangeDateAgeInDays;
            DateTime dateFromUtc = _utcNow.AddDays(-(inactiveChangeDateAgeInDays + MaxLookbackDaysExtentOffset)),
                dateToUtc = _utcNow.AddDays(-MaxLookbackDaysExtentOffset);
            // 90 + 7, 7 days ago (instead of _utcNow for easier testing)

            int count = 0;
            // Stays null when the query returns no rows.
            Dictionary<int, bool> dictionaryInactiveAccounts = null;
            var mostRecentInactiveClients = GetMostRecentInactiveClients(dateFromUtc, dateToUtc, log);
            if (mostRecentInactiveClients != null)
            {
                count = mostRecentInactiveClients.Count;
                dictionaryInactiveAccounts = new Dictionary<int, bool>(count);
                for (int i = 0; i < count; i++)
                    dictionaryInactiveAccounts[mostRecentInactiveClients[i]] = true;

                logTimer.Counter = count;
            }

            _inactiveDeletedDataNew.DictionaryInactiveClientIds = dictionaryInactiveAccounts;

            logTimer.Stop();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadRecentInactiveDivisionIds()
        {
            var log = Log;
            LoggerTimer logTimer = new LoggerTimer(log);
            int inactiveChangeDateAgeInDays = ReportFeederTestFlyweightJob.MaxInactiveChangeDateAgeInDays;
            DateTime dateFromUtc = _utcNow.AddDays(-(inactiveChangeDateAgeInDays + MaxLookbackDaysExtentOffset)),
                dateToUtc = _utcNow.AddDays(-MaxLookbackDaysExtentOffset);
            // 90 + 7, 7 days ago (instead of _utcNow for easier testing)

            int count = 0;
            Dictionary<int, int> dictionaryInactiveDivisions = null;
            var mostRecentInactiveDivisions = GetMostRecentInactiveDivisions(dateFromUtc, dateToUtc, log);
            if (mostRecentInactiveDivisions != null)
            {
                count = mostRecentInactiveDivisions.Count;
                dictionaryInactiveDivisions = new Dictionary<int, int>(count);
                for (int i = 0; i < count; i++)
                {
                    (int divisionId, int clientId) = mostRecentInactiveDivisions[i];
                    // If the same division id appears twice, the client id of the later row wins.
                    dictionaryInactiveDivisions[divisionId] = clientId;
                }

                logTimer.Counter = count;
            }

            _inactiveDeletedDataNew.DictionaryInactiveDivisionIds = dictionaryInactiveDivisions;

            logTimer.Stop();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadRecentInactiveGlimpseIds()
        {
            var log = Log;
            LoggerTimer logTimer = new LoggerTimer(log);
            int inactiveChangeDateAgeInDays = ReportFeederTestFlyweightJob.MaxInactiveChangeDateAgeInDays;
            DateTime dateFromUtc = _utcNow.AddDays(-(inactiveChangeDateAgeInDays + MaxLookbackDaysExtentOffset)),
                dateToUtc = _utcNow.AddDays(-MaxLookbackDaysExtentOffset);
            // 90 + 7, 7 days ago (instead of _utcNow for easier testing)

            int count = 0;
            Dictionary<int, bool> dictionaryInactiveGlimpseSites = null;
            var mostRecentInactiveGlimpseSites = GetMostRecentInactiveGlimpseSites(dateFromUtc, dateToUtc, log);
            if (mostRecentInactiveGlimpseSites != null)
            {
                count = mostRecentInactiveGlimpseSites.Count;
                dictionaryInactiveGlimpseSites = new Dictionary<int, bool>(count);
                for (int i = 0; i < count; i++)
                    dictionaryInactiveGlimpseSites[mostRecentInactiveGlimpseSites[i]] = true;

                logTimer.Counter = count;
            }

            _inactiveDeletedDataNew.DictionaryInactiveGlimpseSiteIds = dictionaryInactiveGlimpseSites;

            logTimer.Stop();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadRecentInactiveProductIds()
        {
            var log = Log;
            LoggerTimer logTimer = new LoggerTimer(log);
            int inactiveChangeDateAgeInDays = ReportFeederTestFlyweightJob.MaxInactiveChangeDateAgeInDays;
            DateTime dateFromUtc = _utcNow.AddDays(-(inactiveChangeDateAgeInDays + MaxLookbackDaysExtentOffset)),
                dateToUtc = _utcNow.AddDays(-MaxLookbackDaysExtentOffset);
            // 90 + 7, 7 days ago (instead of _utcNow for easier testing)

            int count = 0;
            Dictionary<int, bool> dictionaryInactiveProducts = null;
            var mostRecentInactiveProducts = GetMostRecentInactiveProducts(dateFromUtc, dateToUtc, log);
            if (mostRecentInactiveProducts != null)
            {
                count = mostRecentInactiveProducts.Count;
                dictionaryInactiveProducts = new Dictionary<int, bool>(count);
                for (int i = 0; i < count; i++)
                    dictionaryInactiveProducts[mostRecentInactiveProducts[i]] = true;

                logTimer.Counter = count;
            }

            _inactiveDeletedDataNew.DictionaryInactiveProductIds = dictionaryInactiveProducts;

            logTimer.Stop();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadRecentInactiveTestIds()
        {
            var log = Log;
            LoggerTimer logTimer = new LoggerTimer(log);
            int inactiveChangeDateAgeInDays = ReportFeederTestFlyweightJob.MaxInactiveChangeDateAgeInDays;
            DateTime dateFromUtc = _utcNow.AddDays(-(inactiveChangeDateAgeInDays + MaxLookbackDaysExtentOffset)),
                dateToUtc = _utcNow.AddDays(-MaxLookbackDaysExtentOffset);
            // 90 + 7, 7 days ago (instead of _utcNow for easier testing)

            int count = 0;
            Dictionary<long, bool> dictionaryInactiveTests = null;
            var mostRecentInactiveTests = GetMostRecentInactiveTests(dateFromUtc, dateToUtc, log);
            if (mostRecentInactiveTests != null)
            {
                count = mostRecentInactiveTests.Count;
                dictionaryInactiveTests = new Dictionary<long, bool>(count);
                for (int i = 0; i < count; i++)
                    dictionaryInactiveTests[mostRecentInactiveTests[i]] = true;

                logTimer.Counter = count;
            }

            _inactiveDeletedDataNew.DictionaryInactiveTestIds = dictionaryInactiveTests;

            logTimer.Stop();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadRecentDeletedGlimpseSiteIds()
        {
            var log = Log;
            LoggerTimer logTimer = new LoggerTimer(log);
            // Deleted glimpse sites use the fixed real user limit, giving a window from 97 days
            // back to 7 days back.
            int maxLookbackDaysExtent = MaxLookbackDaysToKeepForDeletedRealUser;
            DateTime dateFromUtc = _utcNow.AddDays(-(maxLookbackDaysExtent + MaxLookbackDaysExtentOffset)),
                dateToUtc = _utcNow.AddDays(-MaxLookbackDaysExtentOffset);
            // 90 + 7, 7 days ago (instead of _utcNow for easier testing)

            int count = 0;
            // The most recent change date comes back by reference but is not used by this job.
            var maxChangeDateDeletedSize = DateTime.MinValue;
            Dictionary<int, bool> dictionaryDeletedSites = null;
            // Deleted glimpse sites are read from the change log under the CBT object type.
            var mostRecentDeletedSites = ChangeLogUtilityEF.GetMostRecentDeletedObjects(dateFromUtc, dateToUtc, AvailableObjectType.CBT, Connection, log, ref maxChangeDateDeletedSize, false);
            if (mostRecentDeletedSites != null)
            {
                count = mostRecentDeletedSites.Count;
                dictionaryDeletedSites = new Dictionary<int, bool>(count);
                // Deleted site ids are keyed as int to match the int id taken by
                // IsGlimpseSiteDeleted.
                for (int i = 0; i < count; i++)
                    dictionaryDeletedSites[(int) mostRecentDeletedSites[i]] = true;

                logTimer.Counter = count;
            }

            _inactiveDeletedDataNew.DictionaryDeletedGlimpseSiteIds = dictionaryDeletedSites;

            logTimer.Stop();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadRecentDeletedTestIds()
        {
            var log = Log;
            LoggerTimer logTimer = new LoggerTimer(log);
            int maxLookbackDaysExtent = MaxLookbackDaysToKeepForDeletedSynthetic;
            // Deleted synthetic tests are kept far longer than real user sites: this window
            // reaches back 1107 days and ends 7 days ago.
            DateTime dateFromUtc = _utcNow.AddDays(-(maxLookbackDaysExtent + MaxLookbackDaysExtentOffset)),
                dateToUtc = _utcNow.AddDays(-MaxLookbackDaysExtentOffset);
            // 1100 + 7, 7 days ago (instead of _utcNow for easier testing)

            int count = 0;
            var maxChangeDateDeletedSize = DateTime.MinValue;
            Dictionary<long, bool> dictionaryDeletedTests = null;
            // Deleted tests are read from the change log under the API2 object type.
            var mostRecentInactiveTests = ChangeLogUtilityEF.GetMostRecentDeletedObjects(dateFromUtc, dateToUtc, AvailableObjectType.API2, Connection, log, ref maxChangeDateDeletedSize, false);
            if (mostRecentInactiveTests != null)
            {
                count = mostRecentInactiveTests.Count;
                dictionaryDeletedTests = new Dictionary<long, bool>(count);
                for (int i = 0; i < count; i++)
                    dictionaryDeletedTests[mostRecentInactiveTests[i]] = true;

                logTimer.Counter = count;
            }

            _inactiveDeletedDataNew.DictionaryDeletedTestIds = dictionaryDeletedTests;

            logTimer.Stop();
        }

        #endregion

        #region Database Query Methods - Inactive Data Utilities

        /// <summary>
        /// Get the list of recent inactive clients (only).
        /// </summary>
        public List<int> GetMostRecentInactiveClients(DateTime dateFromUtc, DateTime dateToUtc, ILogger log)
        {
            LoggerTimer logTimer = new LoggerTimer(log);
            List<int> list = new List<int>();

            // The data context is built on this job's own connection.
            IHawkDataContext db = FeederUtilityEF.GetHawkDataContextEF(Connection);

            // Any non-zero status counts as inactive here, and rows changed in the last seven days
            // fall outside the upper bound and are left out.
            var query = from c in db.Client
                where c.ChangeDate > dateFromUtc
                    && c.ChangeDate < dateToUtc
                    && c.StatusTypeId != 0
                select c;

            // The database query runs when this loop enumerates it, not when it is built.
            foreach (var client in query)
            {
                list.Add(client.Id);
            }

            logTimer.Counter = list.Count;
            logTimer.Stop();

            // An empty result becomes null, so the loaders store a null dictionary rather than an
            // empty one and every consumer must handle null.
            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Get the list of recent inactive divisions (only).
        /// </summary>
        public List<(int DivisionId, int ClientId)> GetMostRecentInactiveDivisions(DateTime dateFromUtc, DateTime dateToUtc, ILogger log)
        {
            LoggerTimer logTimer = new LoggerTimer(log);
            List<(int DivisionId, int ClientId)> list = new List<(int DivisionId, int ClientId)>();

            IHawkDataContext db = FeederUtilityEF.GetHawkDataContextEF(Connection);

            var query = from c in db.Division
                where c.ChangeDate > dateFromUtc
                    && c.ChangeDate < dateToUtc
                    && c.StatusTypeId != 0
                select c;

            foreach (var division in query)
            {
                // A client id is kept only for divisions whose parent object type is CBC,
                // otherwise 0 is stored; a CBC row with a null ObjectId makes .Value throw and
                // stops the whole enumeration.
                int clientId = division.ObjectTypeId == (int) AvailableObjectType.CBC ? (int)division.ObjectId.Value : 0;

                list.Add((division.Id, clientId));
            }

            logTimer.Counter = list.Count;
            logTimer.Stop();

            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Get the list of recent inactive glimpse sites (only).
        /// </summary>
        public List<int> GetMostRecentInactiveGlimpseSites(DateTime dateFromUtc, DateTime dateToUtc, ILogger log)
        {
            LoggerTimer logTimer = new LoggerTimer(log);
            List<int> list = new List<int>();

            IHawkDataContext db = FeederUtilityEF.GetHawkDataContextEF(Connection);

            var query = from c in db.GlimpseSite
                where c.ChangeDate > dateFromUtc
                    && c.ChangeDate < dateToUtc
                    && c.StatusTypeId != 0
                select c;

            foreach (var glimpseSite in query)
            {
                list.Add(glimpseSite.Id);
            }

            logTimer.Counter = list.Count;
            logTimer.Stop();

            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Get the list of recent inactive products (only).
        /// </summary>
        public List<int> GetMostRecentInactiveProducts(DateTime dateFromUtc, DateTime dateToUtc, ILogger log)
        {
            LoggerTimer logTimer = new LoggerTimer(log);
            List<int> list = new List<int>();

            IHawkDataContext db = FeederUtilityEF.GetHawkDataContextEF(Connection);

            var query = from c in db.Product
                where c.ChangeDate > dateFromUtc
                    && c.ChangeDate < dateToUtc
                    && c.StatusTypeId != 0
                select c;

            foreach (var product in query)
            {
                list.Add(product.Id);
            }

            logTimer.Counter = list.Count;
            logTimer.Stop();

            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Get the list of recent inactive test (only).
        /// </summary>
        public List<long> GetMostRecentInactiveTests(DateTime dateFromUtc, DateTime dateToUtc, ILogger log)
        {
            LoggerTimer logTimer = new LoggerTimer(log);
            List<long> list = new List<long>();

            IHawkDataContext db = FeederUtilityEF.GetHawkDataContextEF(Connection);

            var query = from c in db.Test
                where c.ChangeDate > dateFromUtc
                    && c.ChangeDate < dateToUtc
                    && c.StatusTypeId != 0
                select c;

            foreach (var test in query)
            {
                list.Add(test.Id);
            }

            logTimer.Counter = list.Count;
            logTimer.Stop();

            return list.Count > 0 ? list : null;
        }

        #endregion
    }
}
