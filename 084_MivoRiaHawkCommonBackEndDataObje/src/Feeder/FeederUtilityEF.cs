using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.BenchmarkIndex;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Gateway;
using MivoRia.Hawk.Common.Interfaces.Glimpse;
using MivoRia.Hawk.Common.Interfaces.InternalMonitoring;
using MivoRia.Hawk.Common.Interfaces.Labels;
using MivoRia.Hawk.Common.Interfaces.Security;
using MivoRia.Hawk.Common.Interfaces.ServerSettings;
using Microsoft.Data.SqlClient;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

/// <summary>
/// Data Context Converted from Linq to Sql to EntityFramework
/// </summary>
public static class FeederUtilityEF
{
    /// <summary>
    /// Defaults to null unless the HawkDataContextFake or HawkReportDataContextFake have been assigned. Used for Unit Tests.
    /// </summary>
    public static IHawkDataContext ContextForUnitTest { get; set; }

    /// <summary>
    /// Defaults to null unless the HawkDataContextFake or HawkReportDataContextFake have been assigned. Used for Unit Tests.
    /// </summary>
    public static IHawkReportDataContext ReportContextForUnitTest { get; set; }

    /// <summary>
    /// Creates full set of empty lists for the unit testing context. Can be added to by unit code.
    /// </summary>
    /// <returns></returns>
    public static HawkReportDataContextFake InitializeReportContextForTestingEF()
    {
        // The fake is registered globally before its tables are set up. Every later call to
        // GetHawkReportDataContextEF in this process returns this instance.
        var hardDataContext = new HawkReportDataContextFake();
        ReportContextForUnitTest = hardDataContext;
        HawkReportDataContextFake.SetupEmptyTables(hardDataContext);
        return hardDataContext;
    }

    /// <returns>Either the HawkDataContext or the HawkDataContextFake (when the context to unit test is not null).</returns>
    public static IHawkDataContext GetHawkDataContextEF(IDbConnection connection, int timeoutSec = 300)
    {
        // A fake assigned for unit tests takes priority, and the connection is then ignored. The
        // timeout is still applied to the fake.
        IHawkDataContext context = ContextForUnitTest ?? new HawkDataContext(connection);
        context.CommandTimeout = timeoutSec;
        return context;
    }

    /// <returns>Either the HawkReportDataContext or the HawkReportDataContextFake (when the context to unit test is not null).</returns>
    public static IHawkReportDataContext GetHawkReportDataContextEF(IDbConnection connection, int timeoutSec = 300)
    {
        // A fake assigned for unit tests takes priority, and the connection is then ignored. The
        // timeout is still applied to the fake.
        IHawkReportDataContext context = ReportContextForUnitTest ?? new HawkReportDataContext(connection);
        context.CommandTimeout = timeoutSec;
        return context;
    }

    /// <summary>
    /// This is a helper utility used by all the feeder unit tests. It populates a data context with a list of record.
    /// </summary>
    public static void PopulateDataContextTableForUnitTest<TDataContextFake, TDataObj>(TDataContextFake dataContext, string tableName, List<TDataObj> listRecords, bool addToExistingRecords = false)
        where TDataObj : class, new()
    {
    }

    public static Dictionary<short, string> BreakupFileByPopulation<TKey, TValue>(DictionaryDeltaFullFeederJob<TKey, TValue> feederJob, List<TValue> list, Dictionary<TKey, TValue> dictionary, Func<IBinaryReaderWriter> createHeader, Func<TValue, TValue> createLightRecord, Func<TValue, HashSet<short>> getSyntheticPopulationIds, string localFileName, out string lightWeightFilePath)
        where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
    {
        // A null result with an empty path tells the caller that no split was made. The split
        // needs the location, location group, population and division jobs to be loaded, and it
        // reads population data from them. Only the population job is read directly in this
        // method.
        if (list == null || feederJob.HasDataLoaded == false ||
            FeederSyntheticLocationJob.Instance?.HasDataLoaded != true ||
            FeederSyntheticLocationGroupJob.Instance?.HasDataLoaded != true ||
            FeederSyntheticPopulationJob.Instance?.HasDataLoaded != true ||
            FeederDivisionJob.Instance?.HasDataLoaded != true)
        {
            lightWeightFilePath = string.Empty;
            return null;
        }

        //if not feed, create pop key files even though the feed is being served up in 1 concatenated file
        var isDelta = feederJob.CurrentIsDelta;

        var dictPop = new Dictionary<short, string>();
        //key is the population, value is the list of records for that population
        var recordsToWrite = new Dictionary<short, HashSet<TValue>>();
        // On a full feed, every known population starts with an empty set, so each one still gets
        // a file even when no record targets it.
        if (isDelta == false && FeederSyntheticPopulationJob.Instance != null)
        {
            //Add in population files that are empty. #1 will have no records from division logic below
            var dictKeys = FeederSyntheticPopulationJob.Instance.GetDictionaryKeys();
            if (dictKeys.SafeCount() > 0)
            {
                foreach (var key in dictKeys)
                    recordsToWrite[key] = new HashSet<TValue>();
            }
        }

        // One list is shared across all records, with a starting capacity of 4.
        // AddBackupPopulations clears it on every call, so backups never leak from one record into
        // the next.
        List<short> listBackupPopulations = new List<short>(4);
        int totalPopulations = FeederSyntheticPopulationJob.Instance?.CountDictionary ?? 0;
        foreach (var kvp in dictionary)
        {
            var item = kvp.Value;
            var targetPopulations = getSyntheticPopulationIds(item);

            var listCorrect = GetPopulationIds<TKey, TValue>(item);

            //counts mismatch like x of 11, add additional populations for backup purpose (otherwise we lose linked test/pg/objects that are missing their location or location group)
            //add in population files that are empty
            if (targetPopulations.SafeCount() != totalPopulations)
                AddBackupPopulations(targetPopulations, listBackupPopulations);

            if (targetPopulations != null || listCorrect != null)
            {
                // A record counts as mismatched when the sizes differ or when the union of both
                // sets is larger than the target set, which means its stored list holds an id the
                // target set lacks. For example, target {1,2} and stored {2,3} have equal counts,
                // but the union has 3 ids, so the record is mismatched.
                var mismatch = targetPopulations.SafeCount() != listCorrect.SafeCount() || targetPopulations.SafeUnion(listCorrect).Count() != targetPopulations.SafeCount();
                if (!isDelta || mismatch)
                {
                    // When the ids are mismatched, the record is first filed under its previously
                    // stored populations, so the files it used to sit in still carry it.
                    if (mismatch)
                        AddRecordsToPopulations(item, listCorrect, ref recordsToWrite);
                    //for backward compatibility, if the list populationIds is null, set them
                    //and the inverse for fulls, make sure they are present and set
                    var listPopulationIds = targetPopulations != null ? targetPopulations.ToList() : null;
                    // This overwrites the record's stored list with the computed targets, backups
                    // included. That is why the mismatch check has to read listCorrect before this
                    // call.
                    SetPopulationIds<TKey, TValue>(item, listPopulationIds);
                    AddRecordsToPopulations(item, listPopulationIds, ref recordsToWrite);
                }
            }
        }

        //for deltas, don't bother looping if no list
        if (isDelta && list.SafeCount() > 0)
        {
            foreach (var item in list)
            {
                var populationIds = GetPopulationIds<TKey, TValue>(item);
                AddRecordsToPopulations(item, populationIds, ref recordsToWrite);
            }
        }

        // The name splits at the first dot, so every extension part is kept. For example,
        // "CPFD_FullLight_Client.jl" gives the prefix "CPFD_FullLight_Client" and the postfix
        // ".jl".
        var separatorIdx = localFileName.IndexOf(".");
        // A leading dot (index 0) leaves the whole name as the prefix. The postfix then also takes
        // the whole name, because only a negative index yields an empty postfix.
        var namePrexix = separatorIdx > 0 ? localFileName.Substring(0, separatorIdx) : localFileName;
        var namePostfix = separatorIdx < 0 ? string.Empty : localFileName.Substring(separatorIdx);

        foreach (var kvp in recordsToWrite)
        {
            // A fresh header is created for each file, because its Count and IsFullFeed are set
            // per population. Factories that return some other header type produce no file.
            var header = createHeader() as DeltaFullFeederFileHeader;
            if (header == null)
                continue;
            header.IsFullFeed = !isDelta;
            header.Count = kvp.Value.Count;

            var popToSavefile = $"{namePrexix}_Pop{kvp.Key}{namePostfix}"; // ex) CPFD_FullLight_Pop1_Client.jl or CPFD_FullLight_Pop1_Client.bin
            BinaryFile.Serialize(popToSavefile, header, kvp.Value.ToList(), feederJob.IsCompressed, feederJob.Log);

            dictPop[kvp.Key] = popToSavefile;
        }

        // The lightweight file is written only when the list has records. It holds one
        // createLightRecord result per record, in list order.
        if (list.SafeCount() > 0 && createHeader() is DeltaFullFeederFileHeader header2)
        {
            //CPFD_FullLight_Client.jl or CPFD_FullLight_Client.bin
            lightWeightFilePath = namePrexix + "_lightweight" + namePostfix;
            header2.Count = list.Count;
            header2.IsFullFeed = !isDelta;
            var lightweightList = new List<TValue>();
            foreach (var item in list)
                lightweightList.Add(createLightRecord(item));

            BinaryFile.Serialize(lightWeightFilePath, header2, lightweightList, feederJob.IsCompressed, feederJob.Log);
        }
        else
        {
            lightWeightFilePath = string.Empty;
        }

        return dictPop;

        #region inner utility methods

        void AddBackupPopulations(HashSet<short> targetPopulations, List<short> listBackupPopulations)
        {
            if (targetPopulations.SafeCount() == 0)
                return;

            var dictSyns = FeederSyntheticPopulationJob.Instance;

            listBackupPopulations.Clear();
            foreach (var id in targetPopulations)
            {
                // Ids with no entry or no BackupId are skipped. The indexer is assumed to return
                // null for an unknown id.
                var backupId = dictSyns[id]?.BackupId;
                if (backupId.HasValue)
                    listBackupPopulations.Add(backupId.Value);
            }

            if (listBackupPopulations.Count > 0)
            {
                foreach (var backupId in listBackupPopulations)
                    targetPopulations.Add(backupId);
            }
        }

        //Divide up the population ids which have targeted or backed up items
        void AddRecordsToPopulations(TValue item, List<short> targetPopulationIds, ref Dictionary<short, HashSet<TValue>> dictionary)
        {
            if (targetPopulationIds.SafeCount() > 0)
            {
                // NOTE!!
                // This division by population is done within the context of translation to backend (FeederJob)
                // The item then contains all the populations that it is targeted in
                // FOLDER: this works since we load Test synthetic data before we load folder, so test assignments with valid population ids are already set
                foreach (var popId in targetPopulationIds)
                {
                    HashSet<TValue> records;
                    if (!dictionary.TryGetValue(popId, out records))
                    {
                        records = new HashSet<TValue>();
                        dictionary[popId] = records;
                    }

                    records.Add(item);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static IQueryable<RegexAssociation> BuildAssociatedRegularExpressionQuery(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from c in context.RegexAssociation select c;
        return query.Where(c => c.ObjectTypeId == (byte)availableObjectType);
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static IQueryable<AssociatedRequestHeader> BuildAssociatedRequestHeaderQuery(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from rh in context.AssociatedRequestHeader where rh.ObjectTypeId == (byte)availableObjectType select rh;
        return query;
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static IQueryable<CustomTestDataElementAssociation> BuildCustomTestDataElementAssociationQuery(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from cd in context.CustomTestDataElementAssociation where cd.ObjectTypeId == (byte)availableObjectType select cd;
        return query;
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static IQueryable<AssociatedSyntheticLocationGroup> BuildAssociatedSyntheticLocationGroup(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from sl in context.AssociatedSyntheticLocationGroup where sl.ObjectTypeId == (byte)availableObjectType select sl;
        return query;
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static IQueryable<TestMiniHar> BuildTestMiniHar(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from h in context.TestMiniHar where h.ObjectTypeId == (byte)availableObjectType select h;
        return query;
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    static IQueryable<TestBulkUrls> BuildTestBulkUrls(IHawkDataContext context, AvailableObjectType objectType)
    {
        //builds TestBulkUrls query
        var query = from b in context.TestBulkUrls select b;
        return query;
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static IQueryable<AssociatedSyntheticLocation> BuildAssociatedSyntheticLocation(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from sl in context.AssociatedSyntheticLocation where sl.ObjectTypeId == (byte)availableObjectType select sl;
        return query;
    }

    public static IQueryable<AssociatedAlertGroup> BuildAssociatedAlertGroup(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from sl in context.AssociatedAlertGroup where sl.ObjectTypeId == (int)(byte)availableObjectType select sl;
        return query;
    }

    public static IQueryable<AssociatedBenchmarkIndex> BuildAssociatedBenchmarkIndex(IHawkDataContext context, AvailableObjectType availableObjectType)
    {
        var query = from bi in context.AssociatedBenchmarkIndex where bi.ObjectTypeId == (byte)availableObjectType select bi;
        return query;
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static IQueryable<AssociatedAdvancedSettings> BuildAssociatedAdvancedSettingsQuery(IHawkDataContext context, AvailableObjectType objectType)
    {
        return from aas in context.AssociatedAdvancedSettings where aas.ObjectTypeId == (byte)objectType select aas;
    }

    /// <summary>
    /// Sorts the labels of each object by key id and the label values by id, so the order is consistent.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="listObjects"></param>
    public static void EnsureConsistentLabelOrder<T>(List<T> listObjects)
        where T : ILabelContainer
    {
        // A null or empty list is a no-op. Items with null Labels are skipped.
        if (listObjects.SafeCount() == 0)
            return;

        foreach (var item in listObjects)
        {
            var lList = item.Labels;

            if (lList == null)
                continue;

            if (lList.Count > 1)
                lList.Sort((x, y) => x.LabelKeyId.CompareTo(y.LabelKeyId));

            foreach (var l in lList)
            {
                var lvList = l.Values;
                if (lvList.SafeCount() > 1)
                    lvList.Sort((x, y) => x.Id.CompareTo(y.Id));
            }
        }
    }

    /// <summary>
    /// Given a list of objects, this populates the associated advanced settings, regex, request headers, custom test data, locations, mini hars and bulk urls of the active ones
    /// </summary>
    public static void DoOptimizedQueryFolderProductOrTestAssociatedObjects<TFeeder>(ILogger log, IHawkDataContext hawkDataContext, List<TFeeder> listItemsToBeFed, AvailableObjectType objectType, int maxItemsForFullScan)
        where TFeeder : class, IKey, IIsActive, IHasRequestHeaders, IHasSyntheticLocations, IHasCustomTestDataElement, new()
    {
        var count = listItemsToBeFed?.Count ?? 0;
        if (count == 0)
            return;

        var timer = new LoggerTimer(log);

        //folders don't have pausing or other active types concepts
        var dictionary = listItemsToBeFed.Where(f => f.IsActive).ToDictionary(f => Convert.ToInt64(f.Key));

        // Advanced settings have to load before the regex step, which writes into the
        // AssociatedAdvancedSettings object assigned here.
        DoAssociatedAdvancedSettingsQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
        //Retain order for regex. Order - Request Header > Regex > Advanced Settings. 
        //when feeding to agents, only the latest value of Testflags, seLfzone value is sent. 
        DoAssociatedRegularExpressionsQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
        DoAssociatedRequestHeadersQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
        DoCustomTestDataElementAssociationQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
        DoAssociatedSyntheticLocationGroupQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
        DoAssociatedSyntheticLocationQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);
        DoAssociatedMiniHarGzipDataQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);

        DoAssociatedTestBulkUrlQuery(hawkDataContext, dictionary, objectType, maxItemsForFullScan, log);

        timer.Suffix = $"type={objectType}; mifs={maxItemsForFullScan}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    static void DoAssociatedTestBulkUrlQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IIsActive, new()
    {
        //Helper function for binding
        if (objectType != AvailableObjectType.Tests || typeof(TFeeder).GetInterface("IHasBulkUrls") == null)
            return;

        var timer = new LoggerTimer(log);
        var query = BuildTestBulkUrls(hawkDataContext, objectType);
        // For small sets, the key filter is pushed into SQL. Above maxItemsForFullScan, the whole
        // table is read and filtered in memory instead, which keeps the IN list bounded.
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains(row.TestId));

        foreach (var row in query)
        {
            var objectId = row.TestId;
            // Only active tests that have some bulk setting get their urls parsed. Rows with null
            // Urls are skipped.
            if (row.Urls != null && dictionary.TryGetValue(objectId, out var feeder) && feeder.IsActive && feeder is IHasBulkUrls hasBulkUrls && hasBulkUrls.IsBulkAny)
            {
                hasBulkUrls.ListBulkUrls = FeederTestJob.ParseBulkUrlsFile(row.Urls);
                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    static void DoAssociatedMiniHarGzipDataQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IIsActive, new()
    {
        //Helper function for binding
        if (objectType != AvailableObjectType.Tests || typeof(TFeeder).GetInterface("IHasMiniHarGzip") == null)
            return;

        var timer = new LoggerTimer(log);
        var query = BuildTestMiniHar(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains(row.ObjectId));

        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            if (dictionary.TryGetValue(objectId, out var feeder) && feeder.IsActive && feeder is IFeederTest test)
            {
                // The mini HAR is kept only for emulated-plus monitors that use the ClearCache
                // user agent type. All other rows are skipped and not counted.
                if (!SyntheticUtility.HasMonitorTypeEmulatedPlus(test.MonitorTypeBitFlags) || test.EmulatedPlusUserAgentTypeId != EmulatedPlusUserAgentType.ClearCache)
                    continue;

                if (feeder is IHasMiniHarGzip hasMiniHarGzip)
                    hasMiniHarGzip.MiniHarGzip = row.MiniHarDataGzip;

                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static void DoAssociatedSyntheticLocationGroupQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IHasSyntheticLocations, IIsActive, new()
    {
        var timer = new LoggerTimer(log);
        var query = BuildAssociatedSyntheticLocationGroup(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains((row.ObjectId)));
        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            // Location groups are added only for items whose schedule settings are item-specific.
            // Other items keep their inherited locations.
            if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeScheduleSettingSpecific)
            {
                item.AddSyntheticLocationGroupId(row.SyntheticLocationGroupId);
                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static void DoAssociatedSyntheticLocationQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IHasSyntheticLocations, IIsActive, new()
    {
        var timer = new LoggerTimer(log);
        var query = BuildAssociatedSyntheticLocation(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains((row.ObjectId)));
        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            // Locations are added only for items whose schedule settings are item-specific.
            if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeScheduleSettingSpecific)
            {
                item.AddSyntheticLocationId(row.SyntheticLocationId);
                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static void DoAssociatedBenchmarkIndexIdsQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IHasBenchmarkIndex, IIsActive, new()
    {
        // Benchmark indexes apply only to tests.
        if (objectType != AvailableObjectType.Tests)
            return;

        var timer = new LoggerTimer(log);
        var query = BuildAssociatedBenchmarkIndex(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains(row.ObjectId));
        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            if (dictionary.TryGetValue(objectId, out var item) && item.IsActive)
            {
                item.AddBenchmarkIndexId(row.BenchmarkIndexId);
                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static void DoCustomTestDataElementAssociationQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IHasCustomTestDataElement, IIsActive, new()
    {
        var timer = new LoggerTimer(log);
        var query = BuildCustomTestDataElementAssociationQuery(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains(row.ObjectId));
        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            // Elements are attached only when custom test data is item-specific.
            if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeCustomTestDataSettingSpecific)
            {
                item.AddCustomTestDataElementId(row.CustomTestDataElementId);
                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static void DoAssociatedAdvancedSettingsQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IHasSyntheticLocations, IIsActive, new()
    {
        //Helper function for binding
        if (typeof(TFeeder).GetInterface("IHasAssociatedAdvancedSettings") == null)
            return;

        var timer = new LoggerTimer(log);
        var query = BuildAssociatedAdvancedSettingsQuery(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains(row.ObjectId));
        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            if (dictionary.TryGetValue(objectId, out var feeder) && feeder.IsActive && feeder is IHasAssociatedAdvancedSettings hasAssociatedAdvancedSettings && hasAssociatedAdvancedSettings.UtilizeAdvancedSettingSpecific)
            {
                // Each matching row replaces the settings object. If an object has several rows,
                // the last row enumerated wins.
                var result = new FeederAssociatedAdvancedSettings(row);
                hasAssociatedAdvancedSettings.AssociatedAdvancedSettings = result;
                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static void DoAssociatedRequestHeadersQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IHasRequestHeaders, IIsActive, new()
    {
        var timer = new LoggerTimer(log);
        var query = BuildAssociatedRequestHeaderQuery(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains(row.ObjectId));
        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            // Headers are added only when request settings are item-specific.
            if (dictionary.TryGetValue(objectId, out var item) && item.IsActive && item.UtilizeRequestSettingSpecific)
            {
                item.AddRequestHeader(new FeederAssociatedRequestHeaderFlyweight(row));
                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Manually querys the database for associated advanced settings, regex, request headers, and test bulk urls. Called by FeederJobs.
    /// </summary>
    /// <returns></returns>
    public static void DoAssociatedRegularExpressionsQuery<TFeeder>(IHawkDataContext hawkDataContext, Dictionary<long, TFeeder> dictionary, AvailableObjectType objectType, int maxItemsForFullScan, ILogger log)
        where TFeeder : class, IIsActive, new()
    {
        var timer = new LoggerTimer(log);
        var query = BuildAssociatedRegularExpressionQuery(hawkDataContext, objectType);
        if (dictionary.Count <= maxItemsForFullScan)
            query = query.Where(row => dictionary.Keys.Contains(row.ObjectId));
        foreach (var row in query)
        {
            var objectId = row.ObjectId;
            if (dictionary.TryGetValue(objectId, out var item) && item.IsActive)
            {
                // When the advanced settings carry the HasFeeder flag, the regex goes into them.
                // Otherwise a FeederTest with that flag stores it as its self-zone pattern. The
                // row is counted even when neither branch applies.
                if (item is IHasAssociatedAdvancedSettings itemWithAssociatedAdvancedSettings && itemWithAssociatedAdvancedSettings.AssociatedAdvancedSettings?.HasTestFlag(AvailableTestFlag.HasFeeder) is true)
                {
                    itemWithAssociatedAdvancedSettings.AssociatedAdvancedSettings.AssignRegexAssociation(row);
                }
                else if (item is FeederTest itemFeederTest && itemFeederTest.HasTestFlag(AvailableTestFlag.HasFeeder))
                {
                    itemFeederTest.IsSelfZonePatternInRegexFormat = row.IsRegex;
                    itemFeederTest.SelfZoneRegexFlags = row.RegexFlags;
                    itemFeederTest.SelfZonePattern = row.RegexPattern;
                }

                timer.Counter++;
            }
        }

        timer.Suffix = $"type={objectType}";
        timer.Stop();
    }

    /// <summary>
    /// Given a list of objects, this applies the associated certificate data to each active one
    /// </summary>
    /// <typeparam name="TFeeder"></typeparam>
    public static void DoQueryAssociatedCertificateData<TFeeder>(IHawkDataContext context, List<TFeeder> listItems, AvailableObjectType objectType, Func<TFeeder, long> getId, Action<TFeeder, CertificateData> applyCertificate, ILogger log, Func<TFeeder, bool> extraWhere = null)
        where TFeeder : IIsActive
    {
        var count = listItems?.Count ?? 0;
        if (count == 0)
            return;

        var timer = new LoggerTimer(log);

        var certs = context.CertificateData;
        var assocCerts = context.AssociatedCertificateData;
        // This sets a 20-second timeout on the shared context. The change persists for any later
        // queries on the same context.
        context.CommandTimeout = 20;

        var query = assocCerts
            .Join(certs,
                ac => ac.CertificateDataId,
                c => c.Id,
                (ac, c) => new
                {
                    AssociatedCertificates = ac,
                    CertificateData = c
                })
            .Where(
                h => h.AssociatedCertificates.ObjectTypeId == (byte)objectType &&
                     h.AssociatedCertificates.ObjectId != null)
            .OrderBy(h => h.CertificateData.StatusTypeId)
            .ThenByDescending(h => h.CertificateData.Id)
            .Select(h => new
            {
                AssociatedCertificates = h.AssociatedCertificates,
                CertificateData = h.CertificateData
            });

        // The capacity is sized at about twice the item count, to avoid rehashing. If two items
        // share an id, the later one replaces the earlier.
        var dictionaryTests = new Dictionary<long, TFeeder>(2 * count + 1);
        for (var i = 0; i < count; i++)
        {
            var test = listItems[i];
            if (test.IsActive && (extraWhere?.Invoke(test) ?? true))
                dictionaryTests[getId(test)] = test;
        }

        var countTests = dictionaryTests.Count;
        if (countTests == 0)
            return;

        // This uses the global FeederJob threshold rather than a parameter.
        if (countTests <= FeederJob.MaxItemsForFullScan)
        {
            var keys = dictionaryTests.Keys;
            query = query.Where(item => keys.Contains((long)item.AssociatedCertificates.ObjectId));
        }

        int userCerts = 0;
        int serverCerts = 0;
        foreach (var item in query)
        {
            if (!dictionaryTests.TryGetValue((long)item.AssociatedCertificates.ObjectId, out var test))
                continue;

            var cert = item.CertificateData;
            applyCertificate(test, cert);
            timer.Counter++;

            // Client and root counts are added to the log only when both are non-zero.
            if (cert.CertificateTypeId == (byte)CertificateType.ClientCertificate) userCerts++;
            if (cert.CertificateTypeId == (byte)CertificateType.RootCertificate) serverCerts++;
        }

        timer.Suffix = $"type={objectType}";
        if (userCerts > 0 && serverCerts > 0)
            timer.Suffix += $"; client_certs={userCerts:n0}; root_certs={serverCerts:n0}";

        timer.Stop();
    }

    public static void DoQueryAssociatedCertificateData<TFeeder>(IFeederSyntheticTestJob<TFeeder> testJob, Func<TFeeder, bool> extraWhere = null)
        where TFeeder : ITestAuthenticationSettings, IIsActive
    {
        DoQueryAssociatedCertificateData(testJob.GetHawkDataContext(), testJob.ListItemsToBeFed, testJob.ObjectType, item => item.ObjectId, (item, data) =>
        {
            // if the user already has active cert, always keep it
            // so only assign if there is no user cert only
            // Note: in general, user cert always has preference over the server cert
            if (item.CertificateIsActive && item.CertificateData != null)
                return;

            item.CertificateData = data.BinaryData;
            item.CertificateIsActive = data.StatusTypeId == (byte)ActiveType.Active;
        }, testJob.Log, extraWhere);
    }
    public static void AddParameters(ConfigParameterContainer parameters, AvailableApplicationType applicationType, List<Assembly> additionalFeederAssemblies = null)
    {
        //we need absolute path if not in same directory as this .exe
        parameters.OptionFlags |= ConfigParameterContainer.Options.MatchFilenameOnly;

        var isAgent = applicationType == AvailableApplicationType.Agent;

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
        FeederGenericJobUtility.RegisterApplicationParameters(parameters, applicationType, additionalFeederAssemblies);

        // Agents register parameters for all the extra jobs. Other application types register only
        // the shared set.
        if (isAgent)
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
            FeederModelJob.AddParameters(parameters);
            FeederNotificationGroupJob.AddParameters(parameters);
            FeederPushApiEndpointJob.AddParameters(parameters);
            FeederPushNotificationsUserJob.AddParameters(parameters);
            FeederScheduleJob.AddParameters(parameters);
            FeederSloJob.AddParameters(parameters);
            FeederSpotlightJob.AddParameters(parameters);
            FeederSyntheticMonitorPackageJob.AddParameters(parameters);
            FeederTestJob.AddParameters(parameters);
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

    public static void Init(string connectionStringMain = null, string connectionStringReports = null, List<Assembly> additionalFeederAssemblies = null)
    {
        var applicationType = FeederGenericJobUtility.ApplicationType;
        var isAgent = applicationType == AvailableApplicationType.Agent;

        var sharedJobs = new List<FeederJob>();
        sharedJobs.Add(FeederApdexThresholdJob.Init(true));
        sharedJobs.Add(FeederClientJob.Init(true, true));
        sharedJobs.Add(FeederCustomTestDataElementJob.Init(true));
        sharedJobs.Add(FeederGlimpseSiteJob.Init(true, true, connectionStringReports));
        // This must be set after Init, because Instance is created there.
        FeederGlimpseSiteJob.Instance.AllowInactiveSites = true;
        sharedJobs.Add(FeederInternetServiceJob.Init(true, true));
        sharedJobs.Add(FeederMachineJob.Init(true, true, applicationType));
        sharedJobs.Add(FeederProductJob.Init(true, true));
        var locationJob = FeederSyntheticLocationJob.Init(true, true, false, false);
        sharedJobs.Add(locationJob);
        // The location job loads inactive, paused and restricted data too, so all locations stay
        // resolvable.
        locationJob.LoadActiveOnly = false;
        locationJob.LoadPaused = true;
        locationJob.LoadRestrictedIpAddresses = true;
        locationJob.LoadRestrictedMachines = true;
        sharedJobs.Add(FeederSyntheticLocationGroupJob.Init(true, true));
        sharedJobs.Add(FeederTestFolderJob.Init(true, true));
        sharedJobs.Add(FeederTimeZoneJob.Init(true, true));
        sharedJobs.Add(ReportFeederDivisionJob.Init(true, true));
        sharedJobs.Add(ReportFeederInvalidTestReportDataIntervalJob.Init(true, false, false));
        var testFlyweightJob = ReportFeederTestFlyweightJob.Init(true, true);
        sharedJobs.Add(testFlyweightJob);
        testFlyweightJob.AllowInactiveTests = true;
        testFlyweightJob.LoadSyntheticLocationData = true;

        // In non-agent mode, the shared jobs are added to the generic job pool. The agent-only
        // jobs below are never started in that mode.
        if (!isAgent)
        {
            FeederGenericJobUtility.SetupJobPool(connectionStringMain: connectionStringMain, additionalFeederAssemblies: additionalFeederAssemblies);
            var jobPool = FeederGenericJobUtility.FeederJobPool;
            foreach (var job in sharedJobs)
                jobPool.Add(job);
        }
        else
        {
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
            var cscJob = FeederCountryStateCityJob.Init(true, true);
            cscJob.LoadInternationalCountryCityKeys = true; // When true, loads additional IDs to historical data, so new client filters works with historical data
            FeederDataViewJob.Init(true, false);
            FeederDivisionJob.Init(true, true);
            FeederDomainGlobalJob.Init(true, true);
            FeederEmulatedPlusUserAgentTypeJob.Init(true);
            FeederFileReferenceJob.Init(true);
            FeederGeographyCityJob.Init(true, true);
            FeederGeographyIpAddressOverrideJob.Init(true);
            // This Init is heavy, so it runs only when its feature is active. Otherwise Instance
            // stays unset.
            if (FeederGeographyIpRangeJob.IsActive) // FeederGeographyIpRangeJob.Init() is heavy and start loading data that is not used when FeatureFlag feature is off
                FeederGeographyIpRangeJob.Init(true, true);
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
            // The population job is needed by BreakupFileByPopulation, and it exists only in agent
            // mode. Elsewhere, the split returns null.
            FeederSyntheticPopulationJob.Init(true, ScheduleServerNodeHealthJob.IsActive);
            FeederTestJob.Init(true, true);
            FeederWebPageTestBrowserTypeJob.Init(true, true);
            FeederWebPageTestConnectionTypeJob.Init(true, true);
            FeederWebPageTestDeviceTypeJob.Init(true, true);
            FeederWebPageTestFolderJob.Init(true, true);
            ReportFeederLightCustomReportRequestJob.Init(true, false);
            ReportFeederLightCustomReportRequestJob.Instance.AllowInactiveRequests = true; // we need all custom report requests
            ReportFeederLightCustomReportTemplateJob.Init(true, false);
            ReportFeederSLAPurgeItemJob.Init(true, false, false);
            // The agent pool is set up after every Init and without the extra assemblies. Unlike
            // the non-agent branch, the shared jobs are not added to the pool here.
            FeederGenericJobUtility.SetupJobPool(connectionStringMain: connectionStringMain);
        }
    }


    internal static List<short> GetPopulationIds<TKey, TValue>(TValue item) where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
    {
        if (item is FeederProduct product)
            return product.ListTargetedPopulationIds;
        if (item is FeederTest test)
            return test.ListTargetedPopulationIds;
        if (item is FeederTestFolder folder)
            return folder.ListTargetedPopulationIds;
        // Only products, tests and test folders carry population ids. Any other type throws.
        throw new NotSupportedException($"Feeder object of type {item.GetType().Name} is not supported.");
    }

    /// <summary>
    /// Types other than the three listed are ignored without raising an error, unlike
    /// GetPopulationIds.
    /// </summary>
    internal static void SetPopulationIds<TKey, TValue>(TValue item, List<short> populationIds) where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
    {
        if (item is FeederProduct product)
            product.ListTargetedPopulationIds = populationIds;
        else if (item is FeederTestFolder folder)
            folder.ListTargetedPopulationIds = populationIds;
        else if (item is FeederTest test)
            test.ListTargetedPopulationIds = populationIds;
    }
}
