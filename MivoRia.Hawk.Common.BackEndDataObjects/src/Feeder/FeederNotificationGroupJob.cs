/*
 * Builds and publishes a compressed feeder file of notification groups, reading them from the Hawk
 * data context in either delta or full mode. One instance per process is created through Init and
 * registered with the monitor; AddParameters must run first so that its configuration callbacks
 * have filled the static fields that Initialize copies into the instance. A query pass loads
 * changed or all groups, adds deleted ids from the change log in delta mode, then attaches contact
 * groups, contacts, emails and push endpoints to each active group. Afterwards the resume point
 * and last-feed time are written back to the shared parameter container, and a successful write is
 * sent to the partition updater services.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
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
    /// Key type is the notification group id; values are FeederNotificationGroup items that the
    /// base class collects through Add and writes out.
    /// </summary>
    public class FeederNotificationGroupJob : DictionaryDeltaFullFeederJob<int, FeederNotificationGroup>
    {
        #region constructors/initializers

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederNotificationGroupJob";

        private const string FeederJobType = "NotificationGroup";
        private const string FeederFileName = "feeder_notification_group.dat.gz";

        /// <summary>
        /// Each parameter name embeds FeederJobType, so the names stay unique per feeder job within
        /// a shared container, for example "RunFreqSecDeltaNotificationGroup".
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
        private static readonly string ParameterRunFreqSecRead = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecReadDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// These statics hold the limit defaults until AddParameters' OnSetValue callbacks
        /// overwrite them; Initialize copies them into the instance, so later changes reach the
        /// instance only through the properties set there.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Remains null until AddParameters runs; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc
        /// index into it, so a feed run before AddParameters fails there.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Filled only by the non-host branch of AddParameters and clamped by ChangeDateLimits in
        /// Initialize before use.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Guards the null check and assignment in Init, so two threads calling Init at once cannot
        /// both create an instance.
        /// </summary>
        private static object _lockNotificationGroup = new object();
        private static FeederNotificationGroupJob _instance;

        /// <summary>
        /// Compression is turned on for every instance, which matches the ".gz" suffix of the
        /// output file name.
        /// </summary>
        protected FeederNotificationGroupJob(bool useConnection, bool useConnectionWithDictionary)
           : base(useConnection, useConnectionWithDictionary, FeederFileName) => IsCompressed = true;

        /// <summary>
        /// Stays null until Init succeeds.
        /// </summary>
        public static FeederNotificationGroupJob Instance => _instance;

        /// <summary>
        /// Non-host processes (the writing side) get the delta and full frequencies plus the three
        /// persisted timestamps; host processes get only the read frequency. Both get the metric
        /// cache size. Each callback copies the parsed value into its static field whenever the
        /// parameter is set.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            // The timestamp parameters registered here are the same names that UpdateLastFeedUtc
            // and UpdateMaxChangeDatePrevUtc later write to, so those writers rely on this branch
            // having run.
            if (!isHost)
            {
                parameter = new ConfigParameter(
                   ParameterRunFreqSecDelta,
                   ParameterRunFreqSecDeltaDescription,
                   DeltaFullFeederJob.RunFreqSecDeltaLimits);

                parameter.OnSetValue += (x, y) =>
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)x).ValueInt;
                };
                parameters.Add(parameter);
                parameter = new ConfigParameter(
                   ParameterRunFreqSecFull,
                   ParameterRunFreqSecFullDescription,
                   DeltaFullFeederJob.RunFreqSecFullLimits);

                parameter.OnSetValue += (x, y) =>
                {
                    _runFreqSecFullStatic = ((ConfigParameter)x).ValueInt;
                };
                parameters.Add(parameter);
                // Defaults to DateTime.MinValue; Initialize clamps it with ChangeDateLimits, so a
                // never-run job starts from the lower limit rather than MinValue itself.
                parameter = new ConfigParameter(
                   ParameterLastDeltaFeedUtc,
                   ParameterLastDeltaFeedUtcDescription,
                   DateTime.MinValue,
                   ConfigParameter.InputTypes.Text
               );

                parameter.OnSetValue += (x, y) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)x).ValueDateTime;
                };
                parameters.Add(parameter);
                parameter = new ConfigParameter(
                   ParameterLastFullFeedUtc,
                   ParameterLastFullFeedUtcDescription,
                   DateTime.MinValue,
                   ConfigParameter.InputTypes.Text
               );

                parameter.OnSetValue += (x, y) =>
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)x).ValueDateTime;
                };
                parameters.Add(parameter);
                parameter = new ConfigParameter(
                   ParameterMaxChangeDatePrevUtc,
                   ParameterMaxChangeDatePrevUtcDescription,
                   DateTime.MinValue,
                   ConfigParameter.InputTypes.Text
               );

                parameter.OnSetValue += (x, y) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)x).ValueDateTime;
                };
                parameters.Add(parameter);
            }
            else
            {
                // Uses the typed IntConfigParameter with a setter delegate in place of the
                // OnSetValue handler used by the other parameters.
                parameters.Add(new IntConfigParameter(
                      ParameterRunFreqSecRead,
                      ParameterRunFreqSecReadDescription,
                      DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority,
                      x => { _runFreqSecReadStatic = x; }
                ));
            }

            // Registered in both branches, so every process can cap its cached metrics.
            parameter = new ConfigParameter(
               ParameterMaxCachedMetrics,
               ParameterMaxCachedMetricsDescription,
               FeederJob.MaxCachedMetricLimits);

            parameter.OnSetValue += (x, y) =>
            {
                _maxCachedMetricsStatic = ((ConfigParameter)x).ValueInt;
            };
            parameters.Add(parameter);
        }

        public static FeederNotificationGroupJob Init(bool useConnection) => Init(useConnection, false);

        /// <summary>
        /// The first call creates the instance and adds it to MonitorQuerySingleton; every later
        /// call throws, even with the same arguments, so the process must call Init exactly once.
        /// </summary>
        public static FeederNotificationGroupJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockNotificationGroup)
            {
                if (_instance == null)
                {
                    _instance = new FeederNotificationGroupJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        #endregion constructors/initializers


        #region properties

        /// <summary>
        /// Name under which the monitor exposes this job's data.
        /// </summary>
        public override string MonitorName => "notification-group";

        public override string MonitorDescription =>
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information "
                    + " via the parameter 'id', provided that the process is not a feeder process.\n"
                    + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', "
                    + "provided the class type possesses an 'IName' interface.\n"
                    + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: "
                    + "json, csv, binary, binarygzip",
                    FeederJobType);

        #endregion properties


        #region public methods

        /// <summary>
        /// Copies the configuration statics into instance properties before base.Initialize runs,
        /// which is presumably where the base class begins using them. With a connection the job
        /// writes and receives the validated timestamps and the delta and full frequencies; without
        /// one it only reads, using the read frequency.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Clamping keeps an unset MinValue or an out-of-range configured date inside
                // ChangeDateLimits, so the delta window built from MaxChangeDatePrevUtc has a
                // usable start.
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            else
            {
                RunFrequencySec = _runFreqSecReadStatic;
            }

            // Captured here so that DoWorkWriting can validate the job and distribute the file;
            // the field may be null if FeederMachineJob has not been created.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        #endregion public methods


        #region protected methods

        /// <summary>
        /// The header is built with a fixed argument of 4.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader() => new DeltaFullFeederFileHeader(4);

        /// <summary>
        /// Returns false without writing if MachineJobUtility rejects this job for the current
        /// machine job. The output file is sent to the partition updater services only after the
        /// base write succeeds, so a failed write is never distributed.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var writeSuccess = base.DoWorkWriting();

            if (writeSuccess && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            return writeSuccess;
        }

        /// <summary>
        /// In delta mode the window runs from the last resume point minus a backward buffer up to
        /// now plus a future buffer. For example, with a prior resume point of 12:00:00 and a
        /// backward buffer of 60 seconds, rows changed from 11:59:00 onward are read again. Rows
        /// reread inside the overlap are added again in the same way as new ones.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var t = new LoggerTimer(Log, "(" + (isDelta ? "delta" : "full") + ")");
            var connection = Connection;
            // This context uses a timeout argument of 300, compared with 60 for the
            // associated-object queries.
            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);

            var objects = hawkDataContext.NotificationGroup.Select(c => c);
            FeederNotificationGroup f;
            // The timer's start time acts as "now" for the query window and for clamping the
            // resume point, so every comparison in this run uses one consistent instant.
            var utcNow = t.UtcStartTime;
            var utcQueryEnd = utcNow.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            var maxChangeDateReturned = DateTime.MinValue;
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            var mostRecentDeletedObjectsChangeDate = DateTime.MinValue;
            List<long> mostRecentDeletedObjectsIds = null;
            var anyChange = false;
            // Moving the window start back covers rows whose ChangeDate was committed late, behind
            // the previous run's maximum.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            // A full run leaves the query unfiltered and loads every notification group.
            if (isDelta)
            {
                objects = objects.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }

            foreach (var row in objects)
            {
                // Only live rows set anyChange; ids that exist only as deletions do not set it.
                if (isDelta)
                {
                    anyChange = true;
                }

                f = new FeederNotificationGroup(row);
                Add(f);

                // Tracks the largest ChangeDate seen among live rows. Deleted ids are not counted,
                // so a run that returns only deletions leaves this at MinValue.
                if (f.ChangeDate > maxChangeDateReturned)
                {
                    maxChangeDateReturned = f.ChangeDate;
                }
            }

            if (isDelta)
            {
                // The same time window is applied to the change log, so deletions are picked up
                // over exactly the span the live-row query covered.
                mostRecentDeletedObjectsIds =
                    ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                        maxChangeDatePrevUtcPlusBuffer,
                        utcQueryEnd,
                        AvailableObjectType.NotificationGroup,
                        connection,
                        Log,
                        ref mostRecentDeletedObjectsChangeDate);

                if (mostRecentDeletedObjectsIds != null)
                {
                    foreach (var id in mostRecentDeletedObjectsIds)
                    {
                        // A deleted group is added as an entry built from its id alone, which
                        // tells readers of the delta file to remove it.
                        f = new FeederNotificationGroup((int)id);
                        Add(f);
                    }
                }
            }

            // Includes both live rows and deletion entries.
            var count = CountList;

            // still perform the other optimized queries because their parent objects may have mutated since the previous run
            if (0 < count && (!isDelta || anyChange))
            {
                if (DeltaFullFeederJob.AssociatedObjectsOptimizedQueryEnabled)
                {
                    // count is replaced by ProcessList's result, and the associated-object queries
                    // below are skipped when that result is zero.
                    count = ProcessList(count, isDelta);
                }

                if (0 < count)
                {
                    if (DeltaFullFeederJob.AssociatedObjectsOptimizedQueryEnabled)
                    {
                        // The optimized path makes one pass over each association table for all
                        // active groups at once. The fallback below runs one query per active
                        // group per table.
                        DoOptimizedQueryNotificationGroupAssociatedObjects(FeederUtilityEF.GetHawkDataContextEF(Connection, 60));
                    }
                    else
                    {
                        DoQueryNotificationGroupContactGroups();
                        DoQueryNotificationGroupContacts();
                        DoQueryNotificationGroupEmails();
                        DoQueryNotificationGroupEndpoints();
                    }
                }

                // When no live rows came back, the resume point is left unchanged and the next
                // delta starts from the same place.
                if (!maxChangeDateReturned.Equals(DateTime.MinValue))
                {
                    // Clamping to now keeps a row stamped inside the future buffer from pushing
                    // the resume point past the current time. For example, with now at 12:03 and a
                    // row stamped 12:05, 12:03 is stored.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcNow, maxChangeDateReturned));
                }

                UpdateLastFeedUtc(isDelta);

                // The timer reports the post-ProcessList count, which excludes the rows counted by
                // the association loaders.
                t.Counter = count;
            }

            t.Stop();
        }

        /// <summary>
        /// The base class reads each item's change date through this accessor.
        /// </summary>
        protected override DateTime GetChangeDate(FeederNotificationGroup value) => value.ChangeDate;

        /// <summary>
        /// The monitor passes a long id, which is narrowed to the int key used by this dictionary.
        /// </summary>
        protected override object GetMonitorItem(long id) => this[(int)id];

        #endregion protected methods


        #region private

        /// <summary>
        /// Only active groups are indexed, so inactive or deleted entries never receive association
        /// rows. ToDictionary throws if two active items share an Id. One timer is shared by the
        /// four loaders, so its counter totals the rows added across all of them.
        /// </summary>
        private void DoOptimizedQueryNotificationGroupAssociatedObjects(IHawkDataContext hawkDataContext)
        {
            var countList = _list?.Count ?? 0;

            if (countList == 0)
            {
                return;
            }

            var dictionaryNotificationGroups = _list.Where(x => x.IsActive).ToDictionary(f => f.Id);
            var t = new LoggerTimer(Log);

            DoQueryNotificationGroupContactGroups(hawkDataContext, dictionaryNotificationGroups, t);
            DoQueryNotificationGroupContacts(hawkDataContext, dictionaryNotificationGroups, t);
            DoQueryNotificationGroupEmails(hawkDataContext, dictionaryNotificationGroups, t);
            DoQueryNotificationGroupEndpoints(hawkDataContext, dictionaryNotificationGroups, t);
        }

        private static void DoQueryNotificationGroupContactGroups(IHawkDataContext hawkDataContext, Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
        {
            var objects = hawkDataContext.NotificationGroupContactGroup.Select(c => c);

            // For sets at or below MaxItemsForFullScan the query is filtered by the id set; above
            // that the whole table is read and rows are matched in memory. Either way, TryGetValue
            // below discards rows for groups that are not in the dictionary.
            if (dictionaryNotificationGroups.Count <= FeederJob.MaxItemsForFullScan)
            {
                objects = objects.Where(filter => dictionaryNotificationGroups.Keys.Contains(filter.NotificationGroupId));
            }

            t.Start();

            // this method uses a dictionary for optimized enumeration
            foreach (var row in objects)
            {
                // t.Counter increases only when AddContactGroupId returns true, so the counter
                // reflects rows accepted by the item, not rows read.
                if (dictionaryNotificationGroups.TryGetValue(row.NotificationGroupId, out var f) && f.AddContactGroupId(row.ContactGroupId))
                {
                    t.Counter++;
                }
            }

            t.Stop();
        }

        private static void DoQueryNotificationGroupContacts(IHawkDataContext hawkDataContext, Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
        {
            var objects = hawkDataContext.NotificationGroupContact.Select(c => c);

            // The size rule and in-memory matching are the same as for contact groups, applied
            // here to the contact table.
            if (dictionaryNotificationGroups.Count <= FeederJob.MaxItemsForFullScan)
            {
                objects = objects.Where(filter => dictionaryNotificationGroups.Keys.Contains(filter.NotificationGroupId));
            }

            t.Start();

            // this method uses a dictionary for optimized enumeration
            foreach (var row in objects)
            {
                if (dictionaryNotificationGroups.TryGetValue(row.NotificationGroupId, out var f) && f.AddContactId(row.ContactId))
                {
                    t.Counter++;
                }
            }

            t.Stop();
        }

        private static void DoQueryNotificationGroupEmails(IHawkDataContext hawkDataContext, Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
        {
            var objects = hawkDataContext.NotificationGroupEmail.Select(c => c);

            // The size rule and in-memory matching are the same as for contact groups, applied
            // here to emails.
            if (dictionaryNotificationGroups.Count <= FeederJob.MaxItemsForFullScan)
            {
                objects = objects.Where(filter => dictionaryNotificationGroups.Keys.Contains(filter.NotificationGroupId));
            }

            t.Start();

            // this method uses a dictionary for optimized enumeration
            foreach (var row in objects)
            {
                if (dictionaryNotificationGroups.TryGetValue(row.NotificationGroupId, out var f) && f.AddEmail(row.Email))
                {
                    t.Counter++;
                }
            }

            t.Stop();
        }

        private static void DoQueryNotificationGroupEndpoints(IHawkDataContext hawkDataContext, Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
        {
            // Endpoint associations are polymorphic, so rows are first limited to the
            // notification-group object type before ObjectId is treated as a group id.
            var objects = hawkDataContext.PushApiEndpointAssociation.Where(c => c.ObjectTypeId == (long)AvailableObjectType.NotificationGroup);

            if (dictionaryNotificationGroups.Count <= FeederJob.MaxItemsForFullScan)
            {
                // ObjectId is narrowed to int to match the dictionary key, both in the filter and
                // in the lookup below.
                objects = objects.Where(filter => dictionaryNotificationGroups.Keys.Contains((int)filter.ObjectId));
            }

            t.Start();

            // this method uses a dictionary for optimized enumeration
            foreach (var row in objects)
            {
                if (dictionaryNotificationGroups.TryGetValue((int)row.ObjectId, out var f) && f.AddPushApiEndpointId(row.PushApiEndpointId))
                {
                    t.Counter++;
                }
            }

            t.Stop();
        }

        /// <summary>
        /// The lambda captures the local notificationGroupId variable rather than its value, so
        /// each foreach re-runs the query with the id of the current item. Assigning the id before
        /// enumerating is what selects that item's rows.
        /// </summary>
        private void DoQueryNotificationGroupContactGroups()
        {
            var t = new LoggerTimer(Log);
            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var objects = hawkDataContext.NotificationGroupContactGroup;
            var notificationGroupId = 0;
            int countList = _list.Count;
            int index;
            FeederNotificationGroup item;

            var query = objects.Where(c => c.NotificationGroupId == notificationGroupId);

            for (index = 0; index < countList; index++)
            {
                item = _list[index];

                if (item.IsActive)
                {
                    notificationGroupId = item.Id;

                    foreach (var row in query)
                    {
                        // Stops reading the remaining rows for this group as soon as the item
                        // rejects one, and moves on to the next group.
                        if (!item.AddContactGroupId(row.ContactGroupId))
                        {
                            break;
                        }

                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Uses the same captured-id, per-group query pattern as the contact-group fallback; each
        /// active item costs one database round trip.
        /// </summary>
        private void DoQueryNotificationGroupContacts()
        {
            var t = new LoggerTimer(Log);
            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var objects = hawkDataContext.NotificationGroupContact;
            var notificationGroupId = 0;
            int countList = _list.Count;
            int index;
            FeederNotificationGroup item;

            var query = objects.Where(c => c.NotificationGroupId == notificationGroupId);

            for (index = 0; index < countList; index++)
            {
                item = _list[index];

                if (item.IsActive)
                {
                    notificationGroupId = item.Id;

                    foreach (var row in query)
                    {
                        if (!item.AddContactId(row.ContactId))
                        {
                            break;
                        }

                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Uses the same per-group query pattern for emails; an AddEmail returning false ends
        /// reading for that group.
        /// </summary>
        private void DoQueryNotificationGroupEmails()
        {
            var t = new LoggerTimer(Log);
            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var objects = hawkDataContext.NotificationGroupEmail;
            var notificationGroupId = 0;
            int countList = _list.Count;
            int index;
            FeederNotificationGroup item;

            var query = objects.Where(c => c.NotificationGroupId == notificationGroupId);

            for (index = 0; index < countList; index++)
            {
                item = _list[index];

                if (item.IsActive)
                {
                    notificationGroupId = item.Id;

                    foreach (var row in query)
                    {
                        if (!item.AddEmail(row.Email))
                        {
                            break;
                        }

                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// The object type is part of the per-group filter, so ids from other object types that
        /// share the same ObjectId value are not picked up.
        /// </summary>
        private void DoQueryNotificationGroupEndpoints()
        {
            var t = new LoggerTimer(Log);
            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var objects = hawkDataContext.PushApiEndpointAssociation;
            var notificationGroupId = 0;
            int countList = _list.Count;
            int index;
            FeederNotificationGroup item;

            var query = objects.Where(c => c.ObjectId == notificationGroupId && c.ObjectTypeId == (long)AvailableObjectType.NotificationGroup);

            for (index = 0; index < countList; index++)
            {
                item = _list[index];

                if (item.IsActive)
                {
                    notificationGroupId = item.Id;

                    foreach (var row in query)
                    {
                        if (!item.AddPushApiEndpointId(row.PushApiEndpointId))
                        {
                            break;
                        }

                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Stores the current feed time under the delta or full name, whichever matches the kind of
        /// run, in the shared parameter container.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Updates the instance property used to build the next delta window, and also writes the
        /// parameter so the value is kept in the configuration container.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Set in Initialize and used by DoWorkWriting for validation and for sending the output
        /// file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion private
    }
}
