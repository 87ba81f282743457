/*
 * Builds data contexts for the main and report databases and runs the queries that copy associated
 * rows (labels, request headers, locations, certificates and more) onto in-memory feeder objects.
 * It also splits a feeder's records into one binary file per synthetic population, and registers
 * parameters and starts feeder jobs at startup. When the static test-context properties are set,
 * every Get*DataContextEF call returns them instead of a new context. The Do*Query methods share
 * one pattern: build an IQueryable filtered by object type, narrow it to the given ids when there
 * are at most maxItemsForFullScan of them, then enumerate it and copy each row onto the matching
 * active object. BreakupFileByPopulation reads the static instances of several feeder jobs, so it
 * produces nothing until those jobs exist and report loaded data; Init creates them.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Holds no instance state; the only shared state is the two test-context properties, which are
    /// process-wide and affect every caller until set back to null.
    /// </summary>
    public static class FeederUtilityEF
    {
        /// <summary>
        /// When non-null, GetHawkDataContextEF returns this same object on every call instead of a
        /// new HawkDataContext, and each call overwrites its CommandTimeout.
        /// </summary>
        public static IHawkDataContext ContextForUnitTest { get; set; }
        /// <summary>
        /// Same role for GetHawkReportDataContextEF; InitializeReportContextForTestingEF sets it.
        /// </summary>
        public static IHawkReportDataContext ReportContextForUnitTest { get; set; }

        /// <summary>
        /// Creates a fake report context and installs it as ReportContextForUnitTest so later
        /// GetHawkReportDataContextEF calls return it. It is then filled with empty tables and
        /// returned. The fake stays installed until the property is set back to null.
        /// </summary>
        public static HawkReportDataContextFake InitializeReportContextForTestingEF()
        {
            var dataContextFake = new HawkReportDataContextFake();
            ReportContextForUnitTest = dataContextFake;
            HawkReportDataContextFake.SetupEmptyTables(dataContextFake);
            return dataContextFake;
        }


        /// <summary>
        /// Extension on a connection: unless a test context is installed, a new HawkDataContext is
        /// built over the given connection on each call. timeoutSec defaults to 300 seconds and is
        /// applied to whichever context is returned.
        /// </summary>
        public static IHawkDataContext GetHawkDataContextEF(this IDbConnection connection, int timeoutSec = 300)
        {
            var context = ContextForUnitTest ?? new HawkDataContext(connection);
            context.CommandTimeout = timeoutSec;
            return context;
        }

        /// <summary>
        /// Report-database counterpart of GetHawkDataContextEF, with the same test override and the
        /// same 300-second default timeout.
        /// </summary>
        public static IHawkReportDataContext GetHawkReportDataContextEF(this IDbConnection connection, int timeoutSec = 300)
        {
            var context = ReportContextForUnitTest ?? new HawkReportDataContext(connection);
            context.CommandTimeout = timeoutSec;
            return context;
        }

        public static void PopulateDataContextTableForUnitTest<TDataContextFake, TDataObj>(TDataContextFake dataContext, String tableName, List<TDataObj> listRecords, bool addToExistingRecords = false) where TDataObj : class, new()
        {
        }


        /// <summary>
        /// Writes the records of a delta/full feeder job into one binary file per synthetic
        /// population plus an optional light-weight file, and returns a map from population id to
        /// the file written for it. dictionary holds every current record and is used to recompute
        /// population targeting. list holds the records of the current feed; it supplies the
        /// light-weight file and, on a delta, extra records. Each record's
        /// ListTargetedPopulationIds is overwritten as a side effect.
        /// </summary>
        public static Dictionary<Int16, String> BreakupFileByPopulation<TKey, TValue>(DictionaryDeltaFullFeederJob<TKey, TValue> feederJob, List<TValue> list, Dictionary<TKey, TValue> dictionary
                                , Func<IBinaryReaderWriter> createHeader, Func<TValue, TValue> createLightRecord, Func<TValue, HashSet<Int16>> getSyntheticPopulationIds
                                , String localFileName, out String lightWeightFilePath)
            where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
        {
            // inner func
            List<Int16> GetListTargetedPopulationIds(TValue item)
            {
                // Reads the population list currently stored on the record; only the three feeder
                // types below carry one, and any other TValue stops the whole call with
                // NotSupportedException.
                switch (item)
                {
                    case FeederProduct product:
                        return product.ListTargetedPopulationIds;
                    case FeederTest test:
                        return test.ListTargetedPopulationIds;
                    case FeederTestFolder label:
                        return label.ListTargetedPopulationIds;
                    default:
                        throw new NotSupportedException("Feeder object of type " + item.GetType().Name + " is not supported.");
                }
            }
            // inner func
            void SetListTargetedPopulationIds(TValue item, List<Int16> populationIds)
            {
                // Stores a new population list. Other types are not written to, but for dictionary
                // records GetListTargetedPopulationIds runs first and has already thrown for them.
                switch (item)
                {
                    case FeederProduct product:
                        product.ListTargetedPopulationIds = populationIds;
                        break;
                    case FeederTestFolder label:
                        label.ListTargetedPopulationIds = populationIds;
                        break;
                    case FeederTest test:
                        test.ListTargetedPopulationIds = populationIds;
                        break;
                }
            }

            // check
            if (list == null || (!feederJob.HasDataLoaded) || (!FeederSyntheticLocationJob.Instance?.HasDataLoaded ?? true)
                || (!FeederSyntheticLocationGroupJob.Instance?.HasDataLoaded ?? true) || (!FeederSyntheticPopulationJob.Instance?.HasDataLoaded ?? true)
                || (!FeederDivisionJob.Instance?.HasDataLoaded ?? true))
            {
                // A job whose Instance is null counts as not loaded, because the null-conditional
                // yields null and ?? turns it into true. A null return therefore means nothing was
                // written, as distinct from an empty map.
                lightWeightFilePath = String.Empty;
                return null;
            }

            // init
            var isDelta = feederJob.CurrentIsDelta;
            // Population id to the local file path written for that population.
            var dictionaryFileNamePop = new Dictionary<Int16, String>();
            // Population id to the set of records destined for that population's file. It is a
            // HashSet, so a record reached twice for the same population, for example through its
            // old and its new list, is kept once under the set's equality.
            var recordsToWrite = new Dictionary<Int16, HashSet<TValue>>();

            #region closures for adding data

            // Adds the record to the set of every population in targetPopulationIds and creates
            // sets on demand, so populations not seeded below still get a file once any record
            // targets them. An empty list adds nothing.
            void AddToRecordsToWrite(TValue item, List<Int16> targetPopulationIds)
            {
                if (targetPopulationIds.SafeCount() > 0)
                {
                    foreach (var popId in targetPopulationIds)
                    {
                        if (!recordsToWrite.TryGetValue(popId, out var set))
                        {
                            set = new HashSet<TValue>();
                            recordsToWrite[popId] = set;
                        }
                        set.Add(item); // closure
                    }
                }
            }

            #endregion closures for adding data

            // On a full feed every known population is seeded with an empty set, so each gets a
            // file, with a zero count, even when no record targets it. A delta writes files only
            // for populations that received a record.
            if (!isDelta && (FeederSyntheticPopulationJob.Instance != null))
            {
                var allKeys = FeederSyntheticPopulationJob.Instance.GetDictionaryKeys();
                if (allKeys.SafeCount() > 0)
                {
                    for (var i = 0; i < allKeys.Length; i++)
                    {
                        var key = allKeys[i];
                        recordsToWrite[key] = new HashSet<TValue>();
                    }
                }
            }

            #region TP-5530 - Write all records for all populations

            // One scratch list is reused by AddBackupPopulations for every record, so no list is
            // allocated per record; its contents matter only during that call.
            var backupPopulationScratchPad = new List<Int16>(4);
            // Used to skip the backup expansion for records that already target as many
            // populations as exist; it is 0 when there is no population job.
            var totalPopulations = FeederSyntheticPopulationJob.Instance?.CountDictionary ?? 0;

            foreach (var kvp in dictionary)
            {
                var item = kvp.Value;

                // The set returned here is extended in place by AddBackupPopulations, so the
                // backup ids are added to that same set object.
                var targetPopulationIds = getSyntheticPopulationIds(item);
                var listTargetedPopulationIds = GetListTargetedPopulationIds(item);

                var sizeOfHashSet = targetPopulationIds.SafeCount();
                // Example: with 3 populations, a record targeting {1}, where population 1 has
                // backup 2, becomes {1, 2} and sizeOfHashSet becomes 2. A record already targeting
                // all 3 skips this step.
                if (sizeOfHashSet != totalPopulations)
                {
                    AddBackupPopulations(targetPopulationIds, backupPopulationScratchPad);
                    sizeOfHashSet = targetPopulationIds.SafeCount();
                }

                // A record with neither a computed nor a stored population list is not written to
                // any population file.
                if ((targetPopulationIds != null) || (listTargetedPopulationIds != null))
                {
                    // The lists differ when their counts differ or when equal counts hide
                    // different members. Example: computed {1, 2} against stored [1, 3] gives
                    // counts 2 and 2, but the union {1, 2, 3} has 3 members, so hasDifference is
                    // true. Computed {1, 2} against stored [2, 1] gives a union of 2 and no
                    // difference.
                    var hasDifference = (sizeOfHashSet != listTargetedPopulationIds.SafeCount())
                                        || ((targetPopulationIds.SafeUnion(listTargetedPopulationIds).Count()) != sizeOfHashSet);

                    // A full feed rewrites every such record. A delta writes only records whose
                    // targeting changed; the delta list itself is added separately below.
                    if (!isDelta || hasDifference)
                    {
                        if (hasDifference)
                        {
                            // The old list is read here, before it is replaced, so populations the
                            // record has just left also get it in their file.
                            AddToRecordsToWrite(item, listTargetedPopulationIds); // cleanup metadata
                        }
                        // A new List is stored on the record, so the stored list does not share
                        // the HashSet returned by getSyntheticPopulationIds; a null set stores
                        // null.
                        var targetedPopulationIds = targetPopulationIds?.ToList();
                        SetListTargetedPopulationIds(item, targetedPopulationIds);
                        AddToRecordsToWrite(item, targetedPopulationIds);
                    }
                }
            }

            // The delta records go to the populations stored on them. This runs after the pass
            // above, so a record instance that is also a value in dictionary uses the list just
            // set there.
            if (isDelta && (list.SafeCount() > 0))
            {
                foreach (var item in list)
                {
                    AddToRecordsToWrite(item, GetListTargetedPopulationIds(item));
                }
            }
            #endregion TP-5530

            // Splits the name at its first dot. Example: "feed.bin.gz" gives trunk "feed" and
            // extension ".bin.gz", so population 7 is written to "feed_Pop7.bin.gz"; a name with
            // no dot, such as "feed", gives "feed_Pop7".
            var indexDot = localFileName.IndexOf(".");
            var fileTrunk = indexDot <= 0 ? localFileName : localFileName.Substring(0, indexDot);
            var fileExtension = (indexDot < 0) ? String.Empty : localFileName.Substring(indexDot);

            foreach (var kvp in recordsToWrite)
            {
                // createHeader supplies a fresh header for every file. If it is not a
                // DeltaFullFeederFileHeader, that population is skipped and has no entry in the
                // returned map.
                if (createHeader() is DeltaFullFeederFileHeader fileHeader)
                {
                    fileHeader.IsFullFeed = !isDelta;
                    fileHeader.Count = kvp.Value.Count;
                    var localPopFileName = $"{fileTrunk}_Pop{kvp.Key}{fileExtension}";
                    // The header count is the size of this population's set, and compression and
                    // logging follow the feeder job's settings.
                    BinaryFile.Serialize(localPopFileName, fileHeader, kvp.Value.ToList(), feederJob.IsCompressed, feederJob.Log);
                    dictionaryFileNamePop[kvp.Key] = localPopFileName;
                }
            }

            #region Write Light Weight records

            // list is non-null here because of the early return, so count is its real size.
            var count = list.SafeCount();
            if (count > 0)
            {
                if (createHeader() is DeltaFullFeederFileHeader fileHeaderLight)
                {
                    // Example: trunk "feed" and extension ".bin.gz" give
                    // "feed_lightweight.bin.gz".
                    lightWeightFilePath = fileTrunk + "_lightweight" + fileExtension;
                    fileHeaderLight.Count = list.Count;
                    fileHeaderLight.IsFullFeed = !isDelta;
                    var listLightWeight = new List<TValue>();
                    foreach (var item in list)
                    {
                        // createLightRecord maps each feed record to its reduced form. Exactly one
                        // light record is added per item, so the header count list.Count matches
                        // the records written.
                        listLightWeight.Add(createLightRecord(item));
                    }
                    BinaryFile.Serialize(lightWeightFilePath, fileHeaderLight, listLightWeight, feederJob.IsCompressed, feederJob.Log);
                }
                else
                {
                    // lightWeightFilePath is empty whenever no light-weight file is written, so
                    // callers can test it to learn whether one was.
                    lightWeightFilePath = String.Empty;
                }
            }
            else
            {
                lightWeightFilePath = String.Empty;
            }
            #endregion

            return dictionaryFileNamePop;
        }


        /// <summary>
        /// produces list of synthetic targeted populations and corresponding backup population ids.
        /// </summary>
        /// <param name="targetPopulations">the list of populations for which th evalue(test/product) is targeted for</param>
        /// <param name="listBackupPopulations">the backup population ids for the targeted populations</param>
        private static void AddBackupPopulations(HashSet<Int16> targetPopulations, List<Int16> listBackupPopulations)
        {
            // An empty set has nothing to expand, and the scratch list is then left as it was.
            if (targetPopulations.SafeCount() == 0) return;

            // BreakupFileByPopulation reaches this point only after confirming that the population
            // job's instance exists and has loaded.
            var instancePopulation = FeederSyntheticPopulationJob.Instance;

            // Clears leftovers from the previous record, because the caller reuses one list for
            // all records.
            listBackupPopulations.Clear();

            foreach (var popId in targetPopulations)
            {
                // A null population entry or a null BackupId contributes nothing.
                var backupPopId = instancePopulation[popId]?.BackupId;
                if (backupPopId.HasValue) listBackupPopulations.Add(backupPopId.Value);
            }

            // Backups are collected before any is added, so the set is not modified while it is
            // being enumerated, and a backup's own backup is not followed in this call. Adding an
            // id already in the set has no effect.
            if (listBackupPopulations.Count > 0)
            {
                foreach (var popId in listBackupPopulations)
                {
                    targetPopulations.Add(popId);
                }
            }
        }


        /// <summary>
        /// Builds, without executing, the query for regex associations of one object type. The enum
        /// is cast to Byte to match ObjectTypeId, and rows are read only when a caller enumerates
        /// the result.
        /// </summary>
        public static IQueryable<RegexAssociation> BuildAssociatedRegularExpressionQuery(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.RegexAssociation
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for request header associations.
        /// </summary>
        public static IQueryable<AssociatedRequestHeader> BuildAssociatedRequestHeaderQuery(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.AssociatedRequestHeader
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for custom test data element associations.
        /// </summary>
        public static IQueryable<CustomTestDataElementAssociation> BuildCustomTestDataElementAssociationQuery(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.CustomTestDataElementAssociation
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for synthetic location group associations.
        /// </summary>
        public static IQueryable<AssociatedSyntheticLocationGroup> BuildAssociatedSyntheticLocationGroup(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.AssociatedSyntheticLocationGroup
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for MiniHar rows.
        /// </summary>
        public static IQueryable<TestMiniHar> BuildTestMiniHar(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.TestMiniHar
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Returns the TestBulkUrls rows as a deferred query; DoAssociatedTestBulkUrlQuery narrows
        /// it by TestId.
        /// </summary>
        private static IQueryable<TestBulkUrls> BuildTestBulkUrls(IHawkDataContext context, AvailableObjectType objectType)
        {
            var localQuery = from c in context.TestBulkUrls
                             select c;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for synthetic location associations.
        /// </summary>
        public static IQueryable<AssociatedSyntheticLocation> BuildAssociatedSyntheticLocation(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.AssociatedSyntheticLocation
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for alert group associations.
        /// </summary>
        public static IQueryable<AssociatedAlertGroup> BuildAssociatedAlertGroup(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.AssociatedAlertGroup
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for benchmark index associations.
        /// </summary>
        public static IQueryable<AssociatedBenchmarkIndex> BuildAssociatedBenchmarkIndex(IHawkDataContext context, AvailableObjectType availableObjectType)
        {
            var localQuery = from q in context.AssociatedBenchmarkIndex
                             where q.ObjectTypeId == (Byte)availableObjectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Same deferred, type-filtered pattern, for advanced settings associations.
        /// </summary>
        public static IQueryable<AssociatedAdvancedSettings> BuildAssociatedAdvancedSettingsQuery(IHawkDataContext context, AvailableObjectType objectType)
        {
            var localQuery = from q in context.AssociatedAdvancedSettings
                             where q.ObjectTypeId == (Byte)objectType
                             select q;
            return localQuery;
        }

        /// <summary>
        /// Sorts each object's labels in place by LabelKeyId and each label's values by Id, so the
        /// order no longer depends on the order the rows were read in. List.Sort is not stable, so
        /// entries with equal keys may swap. Lists with a single entry and objects with null Labels
        /// are left untouched.
        /// </summary>
        public static void EnsureConsistentLabelOrder<T>(List<T> listObjects) where T : ILabelContainer
        {
            if (listObjects.SafeCount() == 0) return;
            foreach (var item in listObjects)
            {
                var labels = item.Labels;
                if(null != labels)
                {
                    if(labels.Count > 1)
                    {
                        labels.Sort((x, y) => x.LabelKeyId.CompareTo(y.LabelKeyId));
                    }
                    foreach(var label in labels)
                    {
                        var values = label.Values;
                        if(values.SafeCount() > 1)
                        {
                            values.Sort((x, y) => x.Id.CompareTo(y.Id));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the labels of the objects of a type: each associated label value with its label
        /// key, one FeederLabel per key on each object, then puts the labels in a stable order.
        /// Below maxItemsForFullScan objects only their own associations are queried.
        /// </summary>
        public static void GetAssociatedLabels<T>(ILogger log, AvailableObjectType objectType, List<T> items, IHawkDataContext context, int maxItemsForFullScan) where T : ILabelContainer, IKey
        {
            // Returns before any query is built when there are no items.
            if (items.SafeCount() == 0) return;
            var timer = new LoggerTimer(log);
            var byId = new Dictionary<long, T>(items.Count);
            // Keys are converted to Int64 to match ObjectId. If two items share a key, the later
            // one replaces the earlier and only it receives labels.
            foreach (var item in items) byId[Convert.ToInt64(item.Key)] = item;
            var associations = context.AssociatedLabelValue.Where(a => a.ObjectTypeId == (byte)objectType);
            // With at most maxItemsForFullScan items, the ids are sent with the query as a
            // Contains over a list, which Entity Framework translates to an IN list. Above that
            // limit, all associations of the type are read and unmatched rows are dropped by the
            // byId lookup below. Example: a limit of 500 with 40 items sends 40 ids, while 5000
            // items read every row of the type.
            if (byId.Count <= maxItemsForFullScan)
            {
                var ids = byId.Keys.ToList();
                associations = associations.Where(a => ids.Contains(a.ObjectId));
            }
            var rows = from a in associations
                       join v in context.LabelValue on a.LabelValueId equals v.Id
                       join k in context.LabelKey on v.LabelKeyId equals k.Id
                       select new { a.ObjectId, Value = v, KeyName = k.Name };
            // Grouping happens in memory after AsEnumerable, one group per object and label key.
            // Each group becomes one FeederLabel whose name comes from its first row, since all
            // rows in a group share the key.
            foreach (var group in rows.AsEnumerable().GroupBy(r => (r.ObjectId, r.Value.LabelKeyId)))
            {
                if (!byId.TryGetValue(group.Key.ObjectId, out T item)) continue;
                var label = new FeederLabel { LabelKeyId = group.Key.LabelKeyId, LabelKeyName = group.First().KeyName };
                foreach (var row in group) label.AddValue(new FeederLabelValue(row.Value));
                item.AddLabel(label);
                // Counts labels added, not rows read.
                timer.Counter++;
            }
            // Sorting runs after all groups are attached, because attach order follows the rows as
            // read.
            EnsureConsistentLabelOrder(items);
            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        public static void DoOptimizedQueryFolderProductOrTestAssociatedObjects<TFeeder>(ILogger log, IHawkDataContext hawkDataContext, List<TFeeder> listItemsToBeFed
            , AvailableObjectType objectType, int maxItemsForFullScan)
            where TFeeder : class, IKey, IIsActive, IHasRequestHeaders, IHasSyntheticLocations, IHasCustomTestDataElement, new()
        {
            // A null or empty list returns before the timer starts.
            var totalItems = listItemsToBeFed?.Count ?? 0;
            if (totalItems == 0)
            {
                return;
            }

            var timer = new LoggerTimer(log);
            // Only active items enter the dictionary, keyed by the Int64 form of their Key.
            // ToDictionary throws ArgumentException if two active items share a key.
            var dictionary = listItemsToBeFed.Where(f => f.IsActive).ToDictionary(f => Convert.ToInt64(f.Key));

            // The advanced-settings step must run before the regex step, because
            // DoAssociatedRegularExpressionsQuery reads the AssociatedAdvancedSettings set here to
            // decide where a regex goes. Each step runs its own query, may return early for types
            // it does not apply to, and logs its own timing.
            DoAssociatedAdvancedSettingsQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
            DoAssociatedRegularExpressionsQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
            DoAssociatedRequestHeadersQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
            DoCustomTestDataElementAssociationQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
            DoAssociatedSyntheticLocationGroupQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
            DoAssociatedSyntheticLocationQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
            DoAssociatedMiniHarGzipDataQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
            DoAssociatedTestBulkUrlQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);

            // mifs records the maxItemsForFullScan value in the log line.
            timer.Suffix = $"type={objectType}; mifs={maxItemsForFullScan}";
            timer.Stop();
        }

        private static void DoAssociatedTestBulkUrlQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
            where TFeeder : class, IIsActive, new()
        {
            // Bulk URLs are read only for Validation objects whose type implements IHasBulkUrls.
            // The interface check is by name on the generic type argument, so it is decided once
            // per call rather than per item.
            if (objectType != AvailableObjectType.Validation) return;
            if (typeof(TFeeder).GetInterface(nameof(IHasBulkUrls)) == null) return;

            var timer = new LoggerTimer(log);

            var localQuery = BuildTestBulkUrls(hawkDataContext, objectType);
            // At or below the limit, only rows whose TestId is one of the dictionary keys are
            // fetched; above it, all rows are read and filtered by the lookup below.
            if(dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.TestId)
                             select q;
            }

            foreach (var row in localQuery)
            {
                Int64 objectId = row.TestId;
                // Rows without Urls, unknown ids and inactive items are skipped. The parsed list
                // is assigned only to items with IsBulkAny and replaces any list set earlier.
                if (row.Urls != null && dictionary.TryGetValue(objectId, out var item) && item.IsActive)
                {
                    if (item is IHasBulkUrls itemBulkUrls && itemBulkUrls.IsBulkAny)
                    {
                        itemBulkUrls.ListBulkUrls = FeederTestJob<FeederTest>.ParseBulkUrlsFile(row.Urls);
                        timer.Counter++;
                    }
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        private static void DoAssociatedMiniHarGzipDataQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
            where TFeeder : class, IIsActive, new()
        {
            // MiniHar data is loaded only for Validation objects whose type implements
            // IHasMiniHarGzip.
            if (objectType != AvailableObjectType.Validation) return;
            if (typeof(TFeeder).GetInterface(nameof(IHasMiniHarGzip)) == null) return;

            var timer = new LoggerTimer(log);

            var localQuery = BuildTestMiniHar(hawkDataContext, objectType);
            if(dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }
            foreach (var row in localQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive)
                {
                    // Only tests with an emulated-plus monitor type whose
                    // EmulatedPlusUserAgentTypeId is still the enum default take the gzip data,
                    // and the counter counts these matches.
                    if (item is IFeederTest feederTest && feederTest.MonitorTypeBitFlags.HasMonitorTypeEmulatedPlus()
                        && feederTest.EmulatedPlusUserAgentTypeId == default(AvailableUserAgentType))
                    {
                        if (item is IHasMiniHarGzip itemMiniHar)
                        {
                            itemMiniHar.MiniHarGzip = row.MiniHarDataGzip;
                        }
                        timer.Counter++;
                    }
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }


        public static void DoAssociatedSyntheticLocationGroupQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log) where TFeeder : class, IHasSyntheticLocations, IIsActive, new()
        {
            // Adds a synthetic location group id to each active item with
            // UtilizeScheduleSettingSpecific; other items get no group ids from here. Every
            // matching row is added, so an object with three group rows receives three calls.
            var timer = new LoggerTimer(log);

            var localQuery = BuildAssociatedSyntheticLocationGroup(hawkDataContext, objectType);
            if(dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }

            foreach (var row in localQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeScheduleSettingSpecific)
                {
                    item.AddSyntheticLocationGroupId(row.SyntheticLocationGroupId);
                    timer.Counter++;
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        public static void DoAssociatedSyntheticLocationQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log) where TFeeder : class, IHasSyntheticLocations, IIsActive, new()
        {
            // Same rule as the group query, applied to individual synthetic location ids.
            var timer = new LoggerTimer(log);

            var localQuery = BuildAssociatedSyntheticLocation(hawkDataContext, objectType);
            if(dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }

            foreach (var row in localQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeScheduleSettingSpecific)
                {
                    item.AddSyntheticLocationId(row.SyntheticLocationId);
                    timer.Counter++;
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        public static void DoAssociatedBenchmarkIndexIdsQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary,
            AvailableObjectType objectType, int maxItemsForFullScan, ILogger log) where TFeeder : class, IHasBenchmarkIndex, IIsActive, new()
        {
            // Benchmark index ids are loaded only for Validation objects. This method is not part
            // of the sequence run by DoOptimizedQueryFolderProductOrTestAssociatedObjects.
            if (objectType != AvailableObjectType.Validation) return;
            var timer = new LoggerTimer(log);

            var localQuery = BuildAssociatedBenchmarkIndex(hawkDataContext, objectType);

            if(dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }

            foreach (var row in localQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive)
                {
                    item.AddBenchmarkIndexId(row.BenchmarkIndexId);
                    timer.Counter++;
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        public static void DoCustomTestDataElementAssociationQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary
            , AvailableObjectType objectType, int maxItemsForFullScan, ILogger log) where TFeeder : class, IHasCustomTestDataElement, IIsActive, new()
        {
            // Custom test data element ids are added only for items with
            // UtilizeCustomTestDataSettingSpecific, one call per matching row.
            var timer = new LoggerTimer(log);

            var localQuery = BuildCustomTestDataElementAssociationQuery(hawkDataContext, objectType);
            if(dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }

            foreach (var row in localQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeCustomTestDataSettingSpecific)
                {
                    item.AddCustomTestDataElementId(row.CustomTestDataElementId);
                    timer.Counter++;
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        public static void DoAssociatedAdvancedSettingsQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary,
            AvailableObjectType objectType, int maxItemsForFullScan, ILogger log) where TFeeder : class, IHasSyntheticLocations, IIsActive, new()
        {
            // Types that do not implement IHasAssociatedAdvancedSettings skip the query entirely,
            // since they have nowhere to store the result.
            if (typeof(TFeeder).GetInterface(nameof(IHasAssociatedAdvancedSettings)) == null)
            {
                return;
            }

            var timer = new LoggerTimer(log);

            var associatedQuery = BuildAssociatedAdvancedSettingsQuery(hawkDataContext, objectType);
            if (dictionary.Count <= maxItemsForFullScan)
            {
                associatedQuery = from q in associatedQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }
            foreach (var row in associatedQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive)
                {
                    // Only items with UtilizeAdvancedSettingSpecific take the row. Each matching
                    // row replaces the item's AssociatedAdvancedSettings, so when one object has
                    // several rows the last one read is kept.
                    if (item is IHasAssociatedAdvancedSettings testAdvSet && testAdvSet.UtilizeAdvancedSettingSpecific)
                    {
                        var advSettingsFlyweight = new FeederAssociatedAdvancedSettings(row);
                        testAdvSet.AssociatedAdvancedSettings = advSettingsFlyweight;
                        timer.Counter++;
                    }
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        public static void DoAssociatedRequestHeadersQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary,
            AvailableObjectType objectType, int maxItemsForFullScan, ILogger log) where TFeeder : class, IHasRequestHeaders, IIsActive, new()
        {
            // Request headers are appended for items with UtilizeRequestSettingSpecific, one
            // FeederAssociatedRequestHeaderFlyweight per row.
            var timer = new LoggerTimer(log);

            var localQuery = BuildAssociatedRequestHeaderQuery(hawkDataContext, objectType);
            if (dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }

            foreach (var row in localQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeRequestSettingSpecific)
                {
                    var requestHeaderFlyWeight = new FeederAssociatedRequestHeaderFlyweight(row);
                    item.AddRequestHeader(requestHeaderFlyWeight);
                    timer.Counter++;
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        public static void DoAssociatedRegularExpressionsQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<Int64, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log) where TFeeder : class, IIsActive, new()
        {
            // Rows are routed by test kind. If an item's advanced settings carry the
            // PerformanceTest flag, the regex is assigned there. Otherwise a FeederTest with that
            // flag takes the pattern, regex switch and flags as its self-zone settings.
            var timer = new LoggerTimer(log);
            var localQuery = BuildAssociatedRegularExpressionQuery(hawkDataContext, objectType);
            if(dictionary.Count <= maxItemsForFullScan)
            {
                localQuery = from q in localQuery
                             where dictionary.Keys.Contains(q.ObjectId)
                             select q;
            }

            foreach (RegexAssociation row in localQuery)
            {
                Int64 objectId = row.ObjectId;
                if (dictionary.TryGetValue(objectId, out var item) && item.IsActive)
                {
                    // The null-conditional with ?? false treats missing advanced settings as not a
                    // performance test, so such items fall through to the FeederTest check.
                    if(item is IHasAssociatedAdvancedSettings feederSyntheticTest 
                        && (feederSyntheticTest.AssociatedAdvancedSettings?.HasTestFlag(AvailableTestFlag.PerformanceTest) ?? false))
                    {
                        feederSyntheticTest.AssociatedAdvancedSettings.AssignRegexAssociation(row);
                    }
                    else if(item is FeederTest localTest && localTest.HasTestFlag(AvailableTestFlag.PerformanceTest))
                    {
                        localTest.IsSelfZonePatternInRegexFormat = row.IsRegex;
                        localTest.SelfZoneRegexFlags = row.RegexFlags;
                        localTest.SelfZonePattern = row.RegexPattern;
                    }
                    timer.Counter++;
                }
            }

            timer.Suffix = $"type={objectType}";
            timer.Stop();
        }

        /// <summary>
        /// Loads the certificates linked to the given objects and hands each row to
        /// applyCertificate, which decides how the object's fields change. getId supplies the key
        /// matched against ObjectId, and extraWhere, when given, further restricts which active
        /// items take part.
        /// </summary>
        public static void DoQueryAssociatedCertificateData<TFeeder>(IHawkDataContext context, List<TFeeder> listItems, AvailableObjectType objectType
                                    , Func<TFeeder, Int64> getId, Action<TFeeder, CertificateData> applyCertificate, ILogger log
                                    , Func<TFeeder, Boolean> extraWhere = null) where TFeeder : IIsActive
        {
            int totalItems = listItems?.Count ?? 0;
            if (totalItems == 0) return;

            var timer = new LoggerTimer(log);
            var localCertQuery = context.CertificateData;
            var localAssociatedCertQuery = context.AssociatedCertificateData;
            // Sets a 20-second timeout on the passed context, and it stays in effect for later
            // queries on that context.
            context.CommandTimeout = 20;

            // Rows arrive ordered by StatusTypeId and then by Id, highest first, so for each
            // object applyCertificate sees certificates of one status together. The callback in
            // the overload below depends on this order to decide which certificate is kept.
            var localQuery = from ac in localAssociatedCertQuery
                          join c in localCertQuery on ac.CertificateDataId equals c.Id
                          where ac.ObjectTypeId == (Byte)objectType && ac.ObjectId != null
                          orderby c.StatusTypeId, c.Id descending
                          select new { AssociatedCertificates = ac, CertificateData = c };

            // A capacity of twice the count plus one leaves room for every item without regrowth;
            // when ids are duplicated, the last item is kept.
            var dictionaryTests = new Dictionary<Int64, TFeeder>(2 * totalItems + 1);
            for (int i = 0; i < totalItems; i++)
            {
                var item = listItems[i];
                if (item.IsActive && (extraWhere?.Invoke(item) ?? true))
                {
                    dictionaryTests[getId(item)] = item;
                }
            }

            var recordCount = dictionaryTests.Count;
            // When no item passes the filters, the method returns without running the query.
            if (recordCount == 0) return;

            // This limit is FeederJob.MaxItemsForFullScan rather than a parameter as in the other
            // queries. At or below it, the ids go into the query. The query has already excluded
            // rows with no ObjectId, so reading .Value never meets a null.
            if (recordCount <= FeederJob.MaxItemsForFullScan)
            {
                localQuery = from item in localQuery
                             where dictionaryTests.Keys.Contains(item.AssociatedCertificates.ObjectId.Value)
                             select item;
            }

            var rootCertCount = 0;
            var clientCertCount = 0;

            // execute the query and populate test properties
            foreach (var result in localQuery)
            {
                // Rows for objects outside the dictionary are skipped, which matters when the full
                // scan above read every association of the type.
                if (dictionaryTests.TryGetValue(result.AssociatedCertificates.ObjectId.Value, out var item))
                {
                    var data = result.CertificateData;
                    applyCertificate(item, data);
                    timer.Counter++;

                    // These counts feed only the log suffix. They count every row passed to
                    // applyCertificate, including rows the callback leaves unused.
                    if(data.CertificateTypeId == (byte)CertificateDataTypes.SSLAgentAuthCertificate)
                    {
                        clientCertCount += 1;
                    }
                    if (data.CertificateTypeId == (byte)CertificateDataTypes.SSLProxyRootCertificate)
                    {
                        rootCertCount += 1;
                    }
                }
            }

            timer.Suffix = $"type={objectType}";
            // The counts are appended only when both kinds were seen; if either is zero, neither
            // appears.
            if (rootCertCount > 0 && clientCertCount > 0)
            {
                timer.Suffix += $"; client_certs={clientCertCount:n0}; root_certs={rootCertCount:n0}";
            }
            timer.Stop();
        }

        /// <summary>
        /// Convenience overload for synthetic test jobs: it uses the job's context, items, object
        /// type and log, and keys items by ObjectId.
        /// </summary>
        public static void DoQueryAssociatedCertificateData<TFeeder>(IFeederSyntheticTestJob<TFeeder> testJob, Func<TFeeder, Boolean> extraWhere = null)
            where TFeeder : ITestAuthenticationSettings, IIsActive
        {
            DoQueryAssociatedCertificateData(testJob.GetHawkDataContext(), testJob.ListItemsToBeFed, testJob.ObjectType, item => item.ObjectId
                    , (item, data) =>
                      {
                          // Once an item holds an active certificate with data, later rows leave
                          // it unchanged; until then each row overwrites both fields. Given the
                          // query order, the kept certificate is the first Active one reached, or
                          // else the last row read for that item.
                          if (item.CertificateIsActive && (item.CertificateData != null)) return;
                          item.CertificateData = data.BinaryData;
                          item.CertificateIsActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
                      }, testJob.Log, extraWhere);
        }

        public static void AddParameters(ConfigParameterContainer parameters, AvailableApplicationType applicationType, List<System.Reflection.Assembly> additionalFeederAssemblies = null)
        {
            // Sets DisableAllowAllParameters without clearing any other option flags already on
            // the container.
            parameters.OptionFlags |= ConfigParameterContainer.Options.DisableAllowAllParameters;

            var isBranch = (applicationType == AvailableApplicationType.Branch);

            // Parameters shared by every application type are registered first.
            ChangeLogUtilityEF.AddParameters(parameters);
            DeltaFullFeederJob.AddParameters(parameters);
            FeederApdexThresholdJob.AddParameters(parameters);
            FeederClientJob.AddParameters(parameters);

            FeederCustomTestDataElementJob.AddParameters(parameters);
            FeederGenericJobUtility.AddParameters(parameters);
            FeederGlimpseSiteJob.AddParameters(parameters);
            FeederInternetServiceJob.AddParameters(parameters);
            FeederMachineJob.AddParameters(parameters);
            FeederProductJob.AddParameters(parameters);

            FeederSyntheticLocationJob.AddParameters(parameters);
            FeederSyntheticLocationGroupJob.AddParameters(parameters, true);
            FeederTestFolderJob.AddParameters(parameters);
            MachineJobUtility.AddParameters(parameters);


            ReportFeederDivisionJob.AddParameters(parameters);
            ReportFeederInvalidTestReportDataIntervalJob.AddParameters(parameters);
            ReportFeederTestFlyweightJob.AddParameters(parameters);

            // Application-wide parameters, with additionalFeederAssemblies passed along, come
            // after the common job parameters and before the Branch-only ones.
            FeederGenericJobUtility.RegisterApplicationParameters(parameters, applicationType, additionalFeederAssemblies);

            // FeederDivisionJob's parameters, for example, are registered only here, matching
            // Init, which starts that job only for Branch. BreakupFileByPopulation returns null
            // while that job's instance is missing.
            if (isBranch)
            {
                FeederAlertGroupJob.AddParameters(parameters);
                FeederAlertGroupItemJob.AddParameters(parameters);
                FeederAlertTemplateJob.AddParameters(parameters);
                FeederApiPushTemplateJob.AddParameters(parameters);
                FeederApplicationCheckJob.AddParameters(parameters);
                FeederApplicationVersionJob.AddParameters(parameters);
                FeederAssociatedApplicationVersionJob.AddParameters(parameters);
                FeederAssociatedModelJob.AddParameters(parameters);
                FeederAssociatedSloJob.AddParameters(parameters);
                FeederAuthenticationJob.AddParameters(parameters);

                FeederBenchmarkIndexJob.AddParameters(parameters);
                FeederBgpPeerJob.AddParameters(parameters);
                FeederCaptureServerSyntheticPopulationJob.AddParameters(parameters);
                FeederContactGroupJob.AddParameters(parameters);
                FeederContactJob.AddParameters(parameters);
                FeederContentZoneJob.AddParameters(parameters);

                FeederDataViewJob.AddParameters(parameters);
                FeederDivisionJob.AddParameters(parameters);
                FeederFileReferenceJob.AddParameters(parameters);
                FeederGeographyIpAddressOverrideJob.AddParameters(parameters);
                FeederGeographyIpRangeJob.AddParameters(parameters);
                FeederGlimpseEventJob.AddParameters(parameters);
                FeederGlimpseProviderJob.AddParameters(parameters);
                FeederGlimpseProviderTypeJob.AddParameters(parameters);
                FeederGlimpseSiteBlacklistEntryJob.AddParameters(parameters);
                FeederGlimpseSonarDeviceJob.AddParameters(parameters);

                FeederGlimpseSonarGroupJob.AddParameters(parameters);
                FeederGlimpseSonarLocationJob.AddParameters(parameters);
                FeederGlimpseSonarNetworkDeviceJob.AddParameters(parameters);
                FeederHostCollectionBlacklistJob.AddParameters(parameters);
                FeederInstantTestJob.AddParameters(parameters);
                FeederInstantTestItemJob.AddParameters(parameters);
                FeederInternetWeatherConfigJob.AddParameters(parameters);

                FeederModelJobBase<FeederModel>.AddParameters(parameters);
                FeederNotificationGroupJob.AddParameters(parameters);
                FeederPushApiEndpointJob.AddParameters(parameters);
                FeederPushNotificationsUserJob.AddParameters(parameters);
                FeederScheduleJob.AddParameters(parameters);
                FeederSloJob.AddParameters(parameters);
                FeederSpotlightJob.AddParameters(parameters);
                FeederSyntheticMonitorPackageJob.AddParameters(parameters);
                FeederTestJob<FeederTest>.AddParameters(parameters);
                FeederWebPageTestBrowserTypeJob.AddParameters(parameters);
                FeederWebPageTestConnectionTypeJob.AddParameters(parameters);
                FeederWebPageTestDeviceTypeJob.AddParameters(parameters);
                FeederWebPageTestFolderJob.AddParameters(parameters);

                ReportFeederLightCustomReportRequestJob.AddParameters(parameters);
                ReportFeederLightCustomReportTemplateJob.AddParameters(parameters);
                ReportFeederSLAPurgeItemJob.AddParameters(parameters);

                ScheduleServerFeederTestJob.AddParameters(parameters, applicationType);
            }
        }

        /// <summary>
        /// Initializes needed feeder jobs, optionally assigning the provided connection strings.
        /// </summary>
        public static void Init(string connectionStringMain = null, string connectionStringReports = null, List<System.Reflection.Assembly> additionalFeederAssemblies = null)
        {
            // The application type is read from FeederGenericJobUtility rather than passed in, so
            // it must be set there before Init.
            var applicationType = FeederGenericJobUtility.ApplicationType;
            bool isBranch = applicationType == AvailableApplicationType.Branch;

            // Collects the jobs started for every application type; they are added to the job pool
            // only on the non-Branch path.
            var listSyntheticJobs = new List<FeederJob>();

            listSyntheticJobs.Add(FeederApdexThresholdJob.Init(true));
            listSyntheticJobs.Add(FeederClientJob.Init(true, true));

            listSyntheticJobs.Add(FeederCustomTestDataElementJob.Init(true));
            // Only this job receives connectionStringReports.
            listSyntheticJobs.Add(FeederGlimpseSiteJob.Init(true, true, connectionStringReports));
            FeederGlimpseSiteJob.Instance.AllowInactiveSites = true;
            listSyntheticJobs.Add(FeederInternetServiceJob.Init(true, true));
            listSyntheticJobs.Add(FeederMachineJob.Init(true, true, applicationType));
            listSyntheticJobs.Add(FeederProductJob.Init(true, true));

            // The four flags below are set right after Init and before the job pool is set up.
            var feederJob = FeederSyntheticLocationJob.Init(true, true, false, false);
            listSyntheticJobs.Add(feederJob);
            feederJob.LoadActiveOnly = false; //Need Inactive (e.g. Paused) Sites?  Load all and filter in the Feeder Gen Job
            feederJob.LoadPaused = true; // Need to load paused (inactive) and cached sites for STS (and STS history).
            feederJob.LoadRestrictedIpAddresses = true; // Need Restricted IP Address list.
            feederJob.LoadRestrictedMachines = true; // test jobs run only on restricted machines - this needs to be in the parameters.

            listSyntheticJobs.Add(FeederSyntheticLocationGroupJob.Init(true, true));
            listSyntheticJobs.Add(FeederTestFolderJob.Init(true, true));
            listSyntheticJobs.Add(FeederTimeZoneJob.Init(true, true));
            listSyntheticJobs.Add(ReportFeederDivisionJob.Init(true, true));
            listSyntheticJobs.Add(ReportFeederInvalidTestReportDataIntervalJob.Init(true, false, false));

            var sqlFeederTestFlyweightJob = ReportFeederTestFlyweightJob.Init(true, true);
            listSyntheticJobs.Add(sqlFeederTestFlyweightJob);
            // Inactive tests are kept, and synthetic location data is loaded for them.
            sqlFeederTestFlyweightJob.AllowInactiveTests = true;
            sqlFeederTestFlyweightJob.LoadSyntheticLocationData = true;
            if (!isBranch)
            {
                // SetupJobPool runs before the jobs are added, because FeederJobPool is read right
                // after it; connectionStringMain is passed on here.
                FeederGenericJobUtility.SetupJobPool(null, null, connectionStringMain, additionalFeederAssemblies);
                var localJobPool = FeederGenericJobUtility.FeederJobPool;

                foreach (var feederJob2 in listSyntheticJobs)
                {
                    localJobPool.Add(feederJob2);
                }
            }
            else
            {
                // On Branch every job is initialized individually and none of these is added to
                // listSyntheticJobs; the pool is set up at the end, after all Init calls.
                FeederAgentMonitorErrorJob.Init(true, true);
                FeederAlertGroupJob.Init(true);
                FeederAlertGroupItemJob.Init(true, true);
                FeederAlertTemplateJob.Init(true);
                FeederApiPushTemplateJob.Init(true);
                FeederApplicationCheckJob.Init(true, true, applicationType);
                FeederApplicationVersionJob.Init(true);

                FeederAssociatedApplicationVersionJob.Init(true);
                FeederAssociatedModelJob.Init(true);
                FeederAssociatedSloJob.Init(true);
                FeederAsnGlobalJob.Init(true, true);
                FeederAuthenticationJob.Init(true);
                FeederBandwidthThrottleSettingsJob.Init(true);
                FeederBenchmarkIndexJob.Init(true);

                FeederBgpPeerJob.Init(true);

                FeederCaptureServerSyntheticPopulationJob.Init(true);
                FeederContactGroupJob.Init(true);
                FeederContactJob.Init(true);
                FeederContentZoneJob.Init(true);
                FeederCountryJob.Init(true, true);
                FeederCountryStateJob.Init(true, true);
                var feederCountryStateCityJob = FeederCountryStateCityJob.Init(true, true);
                // Turns on loading of international country city keys for this job.
                feederCountryStateCityJob.LoadInternationalCountryCityKeys = true;
                FeederDataViewJob.Init(true, false);
                FeederDivisionJob.Init(true, true);
                FeederDomainGlobalJob.Init(true, true);
                FeederEmulatedPlusUserAgentTypeJob.Init(true);
                FeederFileReferenceJob.Init(true);

                FeederGeographyCityJob.Init(true, true);
                FeederGeographyIpAddressOverrideJob.Init(true);
                // The IP range job starts only when its IsActive property is true.
                if (FeederGeographyIpRangeJob.IsActive)
                {
                    FeederGeographyIpRangeJob.Init(true, true);
                }
                FeederGlimpseEventJob.Init(true);
                FeederGlimpseProviderJob.Init(true);
                FeederGlimpseProviderProductJob.Init(true);
                FeederGlimpseProviderTypeJob.Init(true);
                FeederGlimpseSiteBlacklistEntryJob.Init(true);
                FeederGlimpseSonarDeviceJob.Init(true);
                FeederGlimpseSonarGroupJob.Init(true);
                FeederGlimpseSonarLocationJob.Init(true);
                FeederGlimpseSonarNetworkDeviceJob.Init(true);
                FeederGlimpseUserAgentDetailTypeJob.Init(true);
                FeederHostCollectionBlacklistJob.Init(true);
                FeederInactiveDeletedDataJob.Init(true, true);

                FeederInstantTestItemJob.Init(true);
                FeederInstantTestJob.Init(true);
                FeederInternetServiceProviderJob.Init(true);
                FeederInternetServiceProviderGlobalJob.Init(true, true);
                FeederInternalMonitoringRestrictedIpAccessJob.Init(true);
                FeederInternetWeatherConfigJob.Init(true);

                FeederModelJob.Init(true);
                FeederNotificationGroupJob.Init(true);
                FeederOrganizationGlobalJob.Init(true, true);
                FeederPushNotificationsUserJob.Init(true);
                FeederPartitionJob.Init(true, true);
                FeederPushApiEndpointJob.Init(true);
                FeederRouterHostJob.Init(true, true, false);
                FeederRouterHostPatternJob.Init(true, true);
                FeederScheduleJob.Init(true, true);
                FeederSloJob.Init(true);
                FeederSpotlightJob.Init(true);
                FeederSyntheticMonitorPackageJob.Init(true, true);
                FeederSyntheticMonitorSetJob.Init(true, true);
                // Its second argument comes from ScheduleServerNodeHealthJob.IsActive. This is the
                // instance BreakupFileByPopulation checks, and it is started only on this path.
                FeederSyntheticPopulationJob.Init(true, ScheduleServerNodeHealthJob.IsActive);
                FeederTestJob<FeederTest>.Init(true, true);
                FeederWebPageTestBrowserTypeJob.Init(true, true);
                FeederWebPageTestConnectionTypeJob.Init(true, true);
                FeederWebPageTestDeviceTypeJob.Init(true, true);
                FeederWebPageTestFolderJob.Init(true, true);

                ReportFeederLightCustomReportRequestJob.Init(true, false);
                // Inactive report requests are kept.
                ReportFeederLightCustomReportRequestJob.Instance.AllowInactiveRequests = true;
                ReportFeederLightCustomReportTemplateJob.Init(true, false);
                ReportFeederSLAPurgeItemJob.Init(true, false, false);

                // Runs last, so every job above has been initialized before the pool is set up.
                FeederGenericJobUtility.SetupJobPool(null, null, connectionStringMain, null);
            }
        }
    }
}
