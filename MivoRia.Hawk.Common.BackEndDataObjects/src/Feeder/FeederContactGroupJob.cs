/*
 * Builds the contact-group feed as a singleton job. A full run takes every contact group with
 * StatusTypeId 0. A delta run takes groups changed inside a buffered window around the stored
 * change-date watermark, plus deleted ids from the change log and groups that only gained new
 * items. Each group goes into the base dictionary feeder, active groups get their contact ids
 * attached, and the written compressed file is sent to partition updater services. Config
 * parameter callbacks fill static fields, Initialize copies them onto the instance once, and a
 * writing run stores its watermarks back through the saved parameter container, so AddParameters
 * must run first.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Keyed by the int contact-group id. A connected instance queries and writes the feed; an
    /// unconnected one only takes the read frequency in Initialize.
    /// </summary>
    public class FeederContactGroupJob
    : DictionaryDeltaFullFeederJob<int, FeederContactGroup>
    {
        #region NESTED DECLARATIONS
        public const string ClassName                                   = "FeederContactGroupJob";
        private const string FeederJobType                              = "ContactGroup";
        private const string FeederFileName                             = "feeder_contact_group.dat.gz";
        /// <summary>
        /// Every parameter name and description is built from FeederJobType, so this one reads
        /// "LastDeltaFeedContactGroupUtc"; changing FeederJobType renames every stored parameter.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc        = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription
                                                                        = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc         = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription
                                                                        = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics        = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription
                                                                        = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc    = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription
                                                                        = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta         = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription
                                                                        = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecRead          = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecReadDescription
                                                                        = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull          = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription
                                                                        = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        #endregion
        #region DATA
        /// <summary>
        /// Each static starts from its limit's default until a registered parameter's set callback
        /// overwrites it; Initialize reads them into instance properties.
        /// </summary>
        private static int                      _maxCachedMetricsStatic                 = MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// Saved by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into it,
        /// so it must be set before a writing run finishes.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static int                      _runFreqSecDeltaStatic                  = RunFreqSecDeltaLimits.DefaultInt;
        private static int                      _runFreqSecReadStatic                   = RunFreqSecReadLimitsHighPriority.DefaultInt;
        private static int                      _runFreqSecFullStatic                   = RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Stays DateTime.MinValue unless the non-host parameters set it; Initialize passes it
        /// through ChangeDateLimits.Validate before use.
        /// </summary>
        private static DateTime                 _lastDeltaFeedUtcStatic;
        private static DateTime                 _lastFullFeedUtcStatic;
        private static DateTime                 _maxChangeDatePrevUtcStatic;
        /// <summary>
        /// One lock serves both singleton creation in Init and every read or write of
        /// _maxCreateDateFromItems, which monitor output and delta runs share.
        /// </summary>
        private static object                   _lockContactGroup                       = new object();
        private static FeederContactGroupJob    _instance;
        /// <summary>
        /// Newest item CreateDate taken by an item pass; MinValue until one finds a new item, and
        /// never written to a parameter, so a new instance starts from the change-date watermark
        /// again.
        /// </summary>
        private DateTime                        _maxCreateDateFromItems;
        /// <summary>
        /// Ids found changed by ChangeDate during the current delta; filled and cleared inside
        /// DoWorkWritingQuery so DoQueryContactGroupItemsForChanges can skip groups already added.
        /// </summary>
        private Dictionary<int, bool>           _dictionaryChangedContactGroups;
        /// <summary>
        /// Groups to reload only because new items appeared; cleared before and after each item
        /// pass.
        /// </summary>
        private Dictionary<int, bool>           _dictionaryChangedContactGroupsViaItem;
        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize; DoWorkWriting checks it for null
        /// before sending the file.
        /// </summary>
        private FeederMachineJob                _feederMachineJob;
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static FeederContactGroupJob     Instance                                { get { return _instance; } }
        #endregion
        #region INTERFACE - IMonitor
        public override string  MonitorName                                 { get { return "contact-group"; } }
        public override string  MonitorDescription                          { get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                                                                                                            " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, " +
                                                                                                            "regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results " +
                                                                                                            "in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); } }
        #endregion
        #region CONSTRUCTOR / DESTRUCTOR
        /// <summary>
        /// Protected so instances come only from Init; IsCompressed goes with the ".gz" file name.
        /// </summary>
        protected FeederContactGroupJob(bool useConnection, bool useConnectionWithDictionary)
        : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed                        = true;
        }
        #endregion
        #region METHODS - STATIC PUBLIC
        /// <summary>
        /// The host branch registers only the read frequency; the other registers the delta/full
        /// frequencies and the three stored timestamps, which UpdateLastFeedUtc and
        /// UpdateMaxChangeDatePrevUtc look up later. Both register the metric cap.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            ConfigParameter                     param;

            _parameters                         = parameters;
            if (!isHost)
            {
                // Each callback copies the new value into its static only; Initialize copies
                // statics once, so later sets reach the instance only on a new Initialize.
                param                           = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits); param.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt; }; parameters.Add(param);
                param                           = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits); param.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt; }; parameters.Add(param);
                param                           = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime); param.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; }; parameters.Add(param);
                param                           = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime); param.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; }; parameters.Add(param);
                param                           = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime); param.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime; }; parameters.Add(param);
            }
            else
                parameters.Add(new IntConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, RunFreqSecReadLimitsHighPriority, x => _runFreqSecReadStatic = x));
            // Registered in both modes.
            param                               = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits); param.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt; }; parameters.Add(param);
        }

        /// <summary>
        /// Same as the two-argument overload with useConnectionWithDictionary false.
        /// </summary>
        public static FeederContactGroupJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        public static FeederContactGroupJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // Create-and-register happens under the lock, so only one caller builds the instance
            // and a second Init throws SingletonAlreadyInitializedException instead of replacing
            // it.
            lock (_lockContactGroup)
                if (_instance == null)
                {
                    _instance                   = new FeederContactGroupJob(useConnection, useConnectionWithDictionary);
                    // Registered so monitor queries can reach this job by its MonitorName.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            return _instance;
        }
        #endregion
        #region METHODS
        protected override void                 Initialize()
        {
            // In connected mode the statics are validated and copied onto the instance and the
            // change dictionaries are built; otherwise only the read frequency is applied.
            MaxCachedMetrics                    = _maxCachedMetricsStatic;
            if (UseConnection)
            {
                // The validated values are written back to the statics as well, so both hold the
                // same dates.
                _lastDeltaFeedUtcStatic         = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic          = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic     = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc                = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc                 = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc            = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta                 = _runFreqSecDeltaStatic;
                RunFreqSecFull                  = _runFreqSecFullStatic;
                // 2001 is only the initial capacity. These dictionaries exist only after this
                // branch, and DoWorkWritingQuery clears them without a null check.
                _dictionaryChangedContactGroups = new Dictionary<int, bool>(2001);
                _dictionaryChangedContactGroupsViaItem
                                                = new Dictionary<int, bool>(2001);
            }
            else
                RunFrequencySec                 = _runFreqSecReadStatic;
            // Read here, so FeederMachineJob must be initialised before this job for the file to
            // be sent.
            _feederMachineJob                   = FeederMachineJob.Instance;
            // Called after the instance values are set, so they are in place when the base
            // initialisation runs.
            base.Initialize();
        }

        protected override IBinaryReaderWriter  CreateHeader ()
        {
            // Every written file starts with a DeltaFullFeederFileHeader built from the byte 2.
            return new DeltaFullFeederFileHeader((byte) 2);
        }

        protected override bool                 DoWorkWriting()
        {
            bool                                result;

            // A failed check ends the run before any query or write.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;
            result                              = base.DoWorkWriting();
            // The file is sent only when the base write succeeded and a machine job exists.
            if (result && _feederMachineJob != null)
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                                                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            return result;
        }

        /// <summary>
        /// The delta window runs from the stored watermark minus DeltaFeedBackwardsBufferSec up to
        /// now plus DeltaFeedFutureBufferSec. With a 60 s backwards buffer and a 12:00:00 watermark
        /// it starts at 11:59:00, so rows near the previous boundary are read again instead of
        /// missed.
        /// </summary>
        protected override void                 DoWorkWritingQuery()
        {
            bool                                isDelta;
            ILogger                             log;
            LoggerTimer                         logTime;
            IDbConnection                       connection;
            IHawkDataContext                    context;       
            IQueryable<ContactGroup>            queryContactGroups;
            IQueryable<ContactGroup>            queryChanges;
            FeederContactGroup                  item;
            DateTime                            now;
            DateTime                            utcQueryEnd;
            DateTime                            maxChangeDate           = DateTime.MinValue;
            // Read once so every query in this run uses the same watermark even if the property
            // changes.
            DateTime                            maxChangeDatePrevUtc    = MaxChangeDatePrevUtc;
            DateTime                            maxChangeDateDeletedObjects
                                                                        = DateTime.MinValue;
            DateTime                            maxChangeDatePrevUtcPlusBuffer;
            List<long>                          changeLogIds            = null;
            // Set by changed rows or by item changes, not by the deleted ids below.
            bool                                hasChanges              = false;
            isDelta                             = CurrentIsDelta;
            log                                 = Log;
            logTime                             = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            connection                          = Connection;
            context                             = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            queryContactGroups                  = context.ContactGroup;
            now                                 = logTime.UtcStartTime;
            utcQueryEnd                         = now.AddSeconds(DeltaFeedFutureBufferSec);                    //    allows for capturing delta added later (after full-job start)
            maxChangeDatePrevUtcPlusBuffer      = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // Cleared here as well as after use, so a run that stopped early cannot leave ids
            // behind.
            _dictionaryChangedContactGroups.Clear();
            // A full run ignores change dates and takes only rows with StatusTypeId 0; a delta run
            // takes rows of any status whose ChangeDate is in the window.
            if (isDelta)
                queryChanges                    = queryContactGroups.Where(c =>    c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer     // all changed
                                                                                && c.ChangeDate <  utcQueryEnd);
            else
                queryChanges                    = queryContactGroups.Where(c =>    c.StatusTypeId  == 0);
            // The query runs here; every row found becomes one feeder item.
            foreach (ContactGroup contactGroup in queryChanges)
            {
                if (isDelta)
                {
                    hasChanges                  = true;
                    _dictionaryChangedContactGroups[contactGroup.Id]
                                                = true;
                }
                item                            = new FeederContactGroup(contactGroup);
                Add(item);
                // The newest ChangeDate among the rows becomes the next watermark.
                if (item.ChangeDate > maxChangeDate)
                    maxChangeDate               = item.ChangeDate;
            }
            if (isDelta)
            {
                // Ids of contact groups deleted in the same window come from the change log.
                changeLogIds                    = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer,
                                                                                                  utcQueryEnd,
                                                                                                  AvailableObjectType.ContactGroup,
                                                                                                  connection,
                                                                                                  log,
                                                                                                  ref maxChangeDateDeletedObjects,
                                                                                                  true);
                if (changeLogIds != null)
                    foreach (long id in changeLogIds)
                    {
                        // A deleted group is added by id alone, narrowed from long to int.
                        item                    = new FeederContactGroup((int) id);
                        Add(item);
                    }
                // Must follow the loop above, since it reads _dictionaryChangedContactGroups to
                // skip groups already added.
                if (DoQueryContactGroupItemsForChanges(maxChangeDatePrevUtc))
                    hasChanges                  = true;
            }
            _dictionaryChangedContactGroups.Clear();
            // Contacts are loaded and watermarks moved only when items exist and, for a delta,
            // something changed. A delta with only deleted ids still adds them but skips this
            // block.
            if (0 < CountList && (!isDelta || hasChanges))
            {
                DoQueryContactGroupItems();
                // The watermark is capped at the run start: a row stamped 12:00:30 in a run
                // started at 12:00:00 sets it to 12:00:00, so the next delta still covers up to
                // that row.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(now, maxChangeDate));
                // Stores the feed time under the delta or full parameter name.
                UpdateLastFeedUtc(isDelta);
                logTime.Counter                 = CountList;
            }
            logTime.Stop();
        }

        protected override DateTime             GetChangeDate(FeederContactGroup value)
        {
            // The base feeder reads each item's change date through this.
            return                              value.ChangeDate;
        }

        protected override string               GetMonitorContentKeyValueRecords(MonitorFormat format)
        { 
            HtmlWriter                          res;

            res                                 = new HtmlWriter();
            res.Append(base.GetMonitorContentKeyValueRecords(format));
            // Read under the lock because the item pass writes this field under the same lock; the
            // row appears only once the field is set.
            lock (_lockContactGroup)
                if (!_maxCreateDateFromItems.Equals(DateTime.MinValue))
                    res.TableKeyValueRecord("Max-Create-Date-from-Items (UTC)", DateTimeUtility.GetString(_maxCreateDateFromItems));
            return res.ToString();
        }

        protected override object               GetMonitorItem(long id)
        {
            // The monitor id is narrowed from long to int before the dictionary lookup.
            return this[(int) id];
        }
        #endregion 
        #region METHODS - PRIVATE
        /// <summary>
        /// For each active group in _list, runs the item query and adds each ContactId to that
        /// group.
        /// </summary>
        private void                            DoQueryContactGroupItems()
        {
            LoggerTimer                         logTime;
            IHawkDataContext                    context;
            IQueryable<ContactGroupItem>        query;
            int                                 contactGroupId;
            int                                 countContactGroup;
            int                                 countContactGroupIndex;
            FeederContactGroup                  contactGroup;
            IQueryable<ContactGroupItem>        queryWhereContactGroup;
            
            logTime                             = new LoggerTimer(Log);
            context                             = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            query                               = context.ContactGroupItem;
            contactGroupId                      = 0;
            // The count is taken once, so items added after this point are not visited.
            countContactGroup                   = _list.Count;
            countContactGroupIndex              = 0;
            // The lambda captures the local contactGroupId, so each enumeration below runs the
            // query with the id set just before it, one query per active group.
            queryWhereContactGroup              = query.Where(c => c.ContactGroupId == contactGroupId);
            while (countContactGroupIndex < countContactGroup)
            {
                contactGroup                    = _list[countContactGroupIndex++];             
                if (contactGroup.IsActive)
                {
                    contactGroupId              = contactGroup.Id;
                    foreach (ContactGroupItem contactGroupItem in queryWhereContactGroup)
                    {
                        // A false from AddContactId stops that group's items; the loop goes on
                        // with the next group.
                        if (!contactGroup.AddContactId(contactGroupItem.ContactId))
                            break;
                        logTime.Counter++;
                    }
                }
            }
            logTime.Stop();
        }

        /// <summary>
        /// Finds groups that gained items since the last run but were not changed by ChangeDate,
        /// and adds them. Returns true when it added any.
        /// </summary>
        private bool                            DoQueryContactGroupItemsForChanges(DateTime maxChangeDatePrevUtc)
        {
            int                                 countChanges = 0;
            LoggerTimer                         logTime;
            IHawkDataContext                    context;
            IQueryable<ContactGroup>            queryContactGroups;
            IQueryable<ContactGroupItem>        queryContactGroupItems;
            int                                 contactGroupId;
            int                                 countDictionary;
            DateTime                            utcNow;
            DateTime                            maxCreateDate;
            DateTime                            minCreateDateAllowed;
            DateTime                            maxCreateDatePrevUtc;
            FeederContactGroup                  item;
            IQueryable<ContactGroupItem>        queryItems;
            IQueryable<ContactGroup>            queryMatchingContactGroup;

            logTime                             = new LoggerTimer(Log);
            context                             = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            queryContactGroups                  = context.ContactGroup;
            queryContactGroupItems              = context.ContactGroupItem;
            contactGroupId                      = 0;
            countDictionary                     = _list.Count;
            utcNow                              = logTime.UtcStartTime.AddHours(2);  //    future-buffering of 2hr ahead
            maxCreateDate                       = DateTime.MinValue;
            // With a watermark of 10:00:00.000, minCreateDateAllowed is 10:00:00.001, so an item
            // created exactly at the watermark is skipped.
            maxCreateDatePrevUtc                = maxChangeDatePrevUtc;
            minCreateDateAllowed                = maxCreateDatePrevUtc.AddMilliseconds(1);
            // Once an earlier pass set the field, the query starts at that item date instead of
            // the change-date watermark.
            lock (_lockContactGroup)
                if (!_maxCreateDateFromItems.Equals(DateTime.MinValue))     //    this ensures that we don't return all contactGroupItems
                    maxCreateDatePrevUtc        = _maxCreateDateFromItems;
            queryItems                          = queryContactGroupItems.Where(c => c.CreateDate >= maxCreateDatePrevUtc
                                                                                 && c.CreateDate <  utcNow);    //    we don't want to have gaps nor have overlap, 2nd call has '>=' 1st call has '<'
            _dictionaryChangedContactGroupsViaItem.Clear();
            foreach (ContactGroupItem contactGroupItem in queryItems)
            {
                // Items created no later than the watermark passed in are always skipped,
                // whichever lower bound the query used. The result is that _maxCreateDateFromItems
                // can move the query start earlier but never earlier than this. Items no later
                // than _maxCreateDateFromItems were taken by an earlier run and are skipped too.
                if (contactGroupItem.CreateDate < minCreateDateAllowed || contactGroupItem.CreateDate <= maxCreateDatePrevUtc)
                    continue;
                // The maximum is taken before the group check below, so items of groups already
                // added still move it.
                if (contactGroupItem.CreateDate > maxCreateDate)
                    maxCreateDate               = contactGroupItem.CreateDate;
                contactGroupId                  = contactGroupItem.ContactGroupId;
                if (_dictionaryChangedContactGroups.ContainsKey(contactGroupId))
                    continue;               //  this would have been done by ChangeDate
                // Counter counts items, not groups: three new items in one group count 3, but the
                // group is loaded once.
                _dictionaryChangedContactGroupsViaItem[contactGroupId]
                                                = true;
                logTime.Counter++;
            }
            // The item watermark moves only when at least one item belonged to a group not already
            // added.
            if (0 < logTime.Counter)
            {
                lock(_lockContactGroup)         //  do this so that we don't have to return to '_maxCreateDateFromItems' query from '_maxChangeDatePrevUtc'
                    _maxCreateDateFromItems     = maxCreateDate;
                // Built once; the captured contactGroupId is reassigned per key below, so each
                // enumeration fetches that group.
                queryMatchingContactGroup       = queryContactGroups.Where(c => c.Id == contactGroupId);
                foreach (KeyValuePair<int, bool> kvp in _dictionaryChangedContactGroupsViaItem)
                {
                    contactGroupId              = kvp.Key;
                    // Only the first matching row is added; a group with no row adds nothing and
                    // is not counted.
                    foreach (ContactGroup contactGroup in queryMatchingContactGroup)
                    {
                        countChanges++;
                        item                    = new FeederContactGroup(contactGroup);
                        Add(item);
                        break;
                    }
                }
                _dictionaryChangedContactGroupsViaItem.Clear();
                if (0 < countChanges)
                    logTime.Suffix              = string.Format(CultureInfo.InvariantCulture, "items_w/changes={0}", countChanges);
            }
            logTime.Stop();
            // True only when a group was actually added, which makes DoWorkWritingQuery load
            // contacts and move the watermarks.
            return                              0 < countChanges;
        }

        private void                            UpdateLastFeedUtc(bool isDelta)
        {
            // Uses the parameters registered only by the non-host branch of AddParameters.
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value
                                                = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value
                                                = CurrentFeedTimeUtc;
        }

        private void                            UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Sets both the instance property used by the next delta and the stored parameter.
            MaxChangeDatePrevUtc                = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value
                                                = value;
        }
        #endregion
    }
}
