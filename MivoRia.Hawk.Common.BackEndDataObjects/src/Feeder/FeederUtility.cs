/*
 * Splits feeder records into one binary file per synthetic population, plus an optional
 * lightweight file, and also supplies helpers for label ordering, data-context creation and
 * certificate loading. BreakupFileByPopulation works out each record's target populations from the
 * caller's callback, widens them with backup populations, stores the result back on the record,
 * groups records by population and serializes each group under a "_Pop{id}" file name. It needs
 * the feeder job and the synthetic location, location group, population and division jobs to have
 * loaded their data first. The first DoQueryAssociatedCertificateData overload joins association
 * rows to certificate rows and hands each match to a callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  #region Public Class FeederUtility

  public static class FeederUtility
  {
    #region Public Static Properties

    /// <summary>
    /// When set, GetHawkDataContext returns this context instead of building a HawkDataContext from
    /// the connection.
    /// </summary>
    public static IHawkDataContext ContextForUnitTest
    {
      get;
      set;
    }

    #endregion

    #region Public Static Methods

    public static Dictionary<short, string> BreakupFileByPopulation<TKey, TValue>(DictionaryDeltaFullFeederJob<TKey, TValue> feederJob, List<TValue> list, Dictionary<TKey, TValue> dictionary,
      Func<IBinaryReaderWriter> createHeader, Func<TValue, TValue> createLightRecord, Func<TValue, HashSet<short>> getSyntheticPopulationIds, string localFileName,
      out string lightWeightFilePath)
      where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
    {
      #region Local Functions

      // Only FeederProduct, FeederTest and FeederTestFolder carry targeted populations; any other
      // type throws here, whereas the setter below ignores it.
      List<short> GetListTargetedPopulationIds(TValue item)
      {
        if (item is FeederProduct feederProduct)
        {
          return feederProduct.ListTargetedPopulationIds;
        }

        if (item is FeederTest feederNetworkTest)
        {
          return feederNetworkTest.ListTargetedPopulationIds;
        }
        if (item is FeederTestFolder feederTestFolder)
        {
          return feederTestFolder.ListTargetedPopulationIds;
        }

        throw new NotSupportedException($"Feeder object of type {item.GetType().Name} is not supported.");
      }

      void SetListTargetedPopulationIds(TValue item, List<short> populationIds)
      {
        if (item is FeederProduct feederProduct)
        {
          feederProduct.ListTargetedPopulationIds = populationIds;
          return;
        }

        if (item is FeederTestFolder feederTestFolder)
        {
          feederTestFolder.ListTargetedPopulationIds = populationIds;
          return;
        }

        if (item is FeederTest feederTest)
        {
          feederTest.ListTargetedPopulationIds = populationIds;
        }
      }

      #endregion

      // Returns null and an empty lightweight path when the list is null or any required job has
      // not loaded.
      if (list == null  ||  feederJob.HasDataLoaded == false  ||  FeederSyntheticLocationJob.Instance?.HasDataLoaded != true  ||  FeederSyntheticLocationGroupJob.Instance?.HasDataLoaded != true
        ||  FeederSyntheticPopulationJob.Instance?.HasDataLoaded != true  ||  FeederDivisionJob.Instance?.HasDataLoaded != true)
      {
        lightWeightFilePath = string.Empty;
        return null;
      }

      bool isDelta = feederJob.CurrentIsDelta;

      Dictionary<short, string> dictionaryResults = new Dictionary<short, string>();
      Dictionary<short, HashSet<TValue>>   recordsToWrite = new Dictionary<short, HashSet<TValue>>();

      #region AddToRecordsToWrite

      // An item can arrive here several times for the same population; the HashSet keeps one entry
      // per item per population.
      void AddToRecordsToWrite(TValue item, List<short> targetPopulationIds)
      {
        if (targetPopulationIds.SafeCount() > 0)
        {
          foreach (short populationId in targetPopulationIds)
          {
            if (recordsToWrite.TryGetValue(populationId, out HashSet<TValue> hashSetItems) == false)
            {
              hashSetItems = new HashSet<TValue>();
              recordsToWrite[populationId] = hashSetItems;
            }
            hashSetItems.Add(item);
          }
        }
      }

      #endregion

      // For a full feed every known synthetic population is given a set up front, so each one gets
      // a file even when no record targets it.
      if (isDelta == false  &&  FeederSyntheticPopulationJob.Instance != null)
      {
        short[] syntheticPopulations = FeederSyntheticPopulationJob.Instance.GetDictionaryKeys();
        if (syntheticPopulations.SafeCount() > 0)
        {
          foreach (short syntheticPopulation in syntheticPopulations)
          {
            recordsToWrite[syntheticPopulation] = new HashSet<TValue>();
          }
        }
      }

      List<short> listBackupPopulations = new List<short>(4);    // Optimization to avoid list re-creation, only clearing is used all around.
      
      // A record whose target set already has as many entries as there are synthetic populations
      // skips the backup expansion below.
      int noOfSyntheticPopulations = FeederSyntheticPopulationJob.Instance?.CountDictionary ?? 0;
      foreach (KeyValuePair<TKey, TValue> keyValuePair in dictionary)
      {
        TValue item = keyValuePair.Value;
        HashSet<short>  targetSyntheticPopulations = getSyntheticPopulationIds(item);
        List<short>     existingTargetedPopulations = GetListTargetedPopulationIds(item);

        if (targetSyntheticPopulations.SafeCount() != noOfSyntheticPopulations)
        {
          // Adds backups into the very set the callback returned, so the change test below counts
          // them too.
          AddBackupPopulations(targetSyntheticPopulations, listBackupPopulations);
        }

        // A record with neither new nor existing targets is skipped, even in a full feed.
        if (targetSyntheticPopulations != null  ||  existingTargetedPopulations != null)
        {
          // Changed when the counts differ, or when the SafeUnion of new and existing targets has
          // a different count from the new targets.
          bool populationsChanged = (targetSyntheticPopulations.SafeCount() != existingTargetedPopulations.SafeCount()) || (targetSyntheticPopulations.SafeUnion(existingTargetedPopulations).Count() != targetSyntheticPopulations.SafeCount());

          if (isDelta == false || populationsChanged == true)
          {
            if (populationsChanged == true)
            {
              // On a change the record is also filed under its old populations. The sets hold the
              // object itself and are serialized later, so those files carry the record's new
              // target list.
              AddToRecordsToWrite(item, existingTargetedPopulations);
            }

            // A null target set stores a null list on the record.
            List<short> newTargetedPopulations = (targetSyntheticPopulations == null ? null : targetSyntheticPopulations.ToList());

            SetListTargetedPopulationIds(item, newTargetedPopulations);
            AddToRecordsToWrite(item, newTargetedPopulations);    // Write them out regardless for Full Feed
          }
        }
      }

      // In a delta, the job's list items are filed under their current target lists, which the
      // loop above may just have replaced.
      if (isDelta == true  &&  list.SafeCount() > 0)
      {
        foreach (TValue item in list)
        {
          AddToRecordsToWrite(item, GetListTargetedPopulationIds(item));
        }
      }

      // Splits at the first dot: "feed.bin.gz" gives "feed" and ".bin.gz", so population 12 is
      // written to "feed_Pop12.bin.gz".
      int extensionIndex = localFileName.IndexOf(".");
      string noExtensionLocalFileName = extensionIndex <= 0 ? localFileName : localFileName.Substring(0, extensionIndex);
      string fileExtension = extensionIndex < 0 ? string.Empty : localFileName.Substring(extensionIndex);

      foreach (KeyValuePair<short, HashSet<TValue>> keyValuePair in recordsToWrite)
      {
        // A fresh header is made for each file. If the factory returns some other type, that
        // population gets no file and no entry in the result.
        if (createHeader() is DeltaFullFeederFileHeader feederFileHeader)
        {
          feederFileHeader.IsFullFeed = !isDelta;
          feederFileHeader.Count = keyValuePair.Value.Count;
          
          string customeFileName = $"{noExtensionLocalFileName}_Pop{keyValuePair.Key}{fileExtension}";
          BinaryFile.Serialize(customeFileName, feederFileHeader, keyValuePair.Value.ToList(), feederJob.IsCompressed, feederJob.Log);
          dictionaryResults[keyValuePair.Key] = customeFileName;
        }
      }

      // The lightweight file holds the createLightRecord form of every list item, without regard
      // to population.
      if (list.SafeCount() > 0)
      {
        if (createHeader() is DeltaFullFeederFileHeader feederFileHeader)
        {
          lightWeightFilePath = noExtensionLocalFileName + "_lightweight" + fileExtension;

          feederFileHeader.Count = list.Count;
          feederFileHeader.IsFullFeed = !isDelta;
          List<TValue> listLightRecords = new List<TValue>();
          foreach (TValue item in list)
          {
            listLightRecords.Add(createLightRecord(item));
          }
          BinaryFile.Serialize(lightWeightFilePath, feederFileHeader, listLightRecords, feederJob.IsCompressed, feederJob.Log); 
        }
        else
        {
          lightWeightFilePath = string.Empty;
        }
      }
      else
      {
        lightWeightFilePath = string.Empty;
      }

      return dictionaryResults;
    }

    /// <summary>
    /// Adds each target's BackupId to the set. Backups of backups are not followed, and targets the
    /// population job does not know are skipped.
    /// </summary>
    private static void AddBackupPopulations(HashSet<short> targetPopulations, List<short> listBackupPopulations)
    {
      if (targetPopulations.SafeCount() == 0)
      {
        return;
      }

      FeederSyntheticPopulationJob populationJob = FeederSyntheticPopulationJob.Instance;

      // The shared buffer is reused. Backups are gathered first and added afterwards, because
      // adding to a HashSet while enumerating it throws InvalidOperationException.
      listBackupPopulations.Clear();

      foreach (short targetPopulation in targetPopulations)
      {
        short? backupId = populationJob[targetPopulation]?.BackupId;
        if (backupId.HasValue == true)
        {
          listBackupPopulations.Add(backupId.Value);
        }
      }

      if (listBackupPopulations.Count > 0)
      {
        foreach (short backupPopulation in listBackupPopulations)
        {
          targetPopulations.Add(backupPopulation);
        }
      }
    }

    public static IHawkDataContext GetHawkDataContext(IDbConnection connection)
    {
      return ContextForUnitTest ?? new HawkDataContext(connection);
    }

    /// <summary>
    /// Sorts in place, labels by LabelKeyId and each label's values by Id, so the same data always
    /// yields the same order; List.Sort is unstable, so equal keys may swap.
    /// </summary>
    public static void EnsureConsistentLabelOrder<T>(List<T> listObjects)
      where T : ILabelContainer
    {
      if (listObjects.SafeCount() == 0)
      {
        return;
      }

      foreach (T item in listObjects)
      {
        List<FeederLabel> listLabels = item.Labels;
        if (listLabels != null)
        {
          if (listLabels.Count > 1)
          {
            listLabels.Sort((x, y) => x.LabelKeyId.CompareTo(y.LabelKeyId));
          }
          foreach (FeederLabel feederLabel in listLabels)
          {
            List<FeederLabelValue> listLabelValues = feederLabel.Values;
            if (listLabelValues.SafeCount() > 1)
            {
              listLabelValues.Sort((x, y) => x.Id.CompareTo(y.Id));
            }
          }
        }
      }
    }

    /// <summary>
    /// Nothing runs when the list is null or empty, or when no item is active and passes
    /// extraWhere.
    /// </summary>
    public static void DoQueryAssociatedCertificateData<T>(IHawkDataContext context, List<T> listItems, AvailableObjectType objectType, Func<T, long> getId, Action<T, CertificateData> applyCertificate, ILogger log, Func<T, bool> extraWhere = null)
      where T : IIsActive
    {
      int countItems = listItems?.Count ?? 0;
      if (countItems == 0)
      {
        return;
      }
      LoggerTimer loggerTimer = new LoggerTimer(log);
      ITable<CertificateData> tableCertificateData = context.CertificateData;
      ITable<AssociatedCertificateData> tableAssociatedCertificateData = context.AssociatedCertificateData;
      context.CommandTimeout = 20; // 20 seconds till command execution times out.
      // The query is deferred and runs at the foreach. Ordering by certificate Id hands each item
      // its certificates in ascending Id order.
      var queryCertificateData = tableAssociatedCertificateData.Join(tableCertificateData, ac => ac.CertificateDataId, c => c.Id,
          (ac, c) => new
          {
            ac,
            c
          }
        )
        .Where(joined => joined.ac.ObjectTypeId == (int)objectType && joined.ac.ObjectId != null)
        .OrderBy(joined => joined.c.Id)
        .Select(joined => new
          {
            AssociatedCertificates = joined.ac,
            CertificateData = joined.c
          }
        );

      // Keyed by getId; if two items share an Id, the later one replaces the earlier.
      var dictionaryTests = new Dictionary<long, T>(2 * countItems + 1);

      for (int i = 0; i < countItems; i++)
      {
        T item = listItems[i];
        if (item.IsActive  &&  (extraWhere?.Invoke(item) ?? true))
        {
          dictionaryTests[getId(item)] = item;
        }
      }

      int countTestsWithSSLCerts = dictionaryTests.Count;
      if (countTestsWithSSLCerts == 0)
      {
        return;
      }

      // Small batches add a Contains filter on the object Ids. Larger batches read every
      // association of the object type, and the TryGetValue below drops rows for other objects.
      if (countTestsWithSSLCerts <= FeederJob.MaxItemsForFullScan)
      {
        queryCertificateData = queryCertificateData.Where(item => dictionaryTests.Keys.Contains(item.AssociatedCertificates.ObjectId.Value));
      }
      int certificateCount = 0, clientCertionCount = 0, rootCertificationCount = 0;
      foreach (var item in queryCertificateData)
      {
        // Every matching row reaches applyCertificate; keeping or replacing earlier certificates
        // is up to that callback.
        if (dictionaryTests.TryGetValue(item.AssociatedCertificates.ObjectId.Value, out T test))
        {
          CertificateData certificateData = item.CertificateData;
          applyCertificate(test, certificateData);
          // Counts applied certificates of all types, not just the two tallied below.
          loggerTimer.Counter++;

          if (certificateData.CertificateTypeId == (int)CertificateDataTypes.SSLAgentAuthCertificate)
          {
            clientCertionCount ++;
          }
          if (certificateData.CertificateTypeId == (int)CertificateDataTypes.SSLProxyRootCertificate)
          {
            rootCertificationCount++;
          }
        }
      }

      // The suffix is set only when both client and root certificates were seen.
      if (clientCertionCount > 0  &&  rootCertificationCount > 0)
      {
        loggerTimer.Suffix = $"client_certs={clientCertionCount}, root_certs={rootCertificationCount}";
      }

      loggerTimer.Stop();
    }

    /// <summary>
    /// Hands the whole job to FeederUtilityEF, with extraWhere passed through unchanged.
    /// </summary>
    public static void DoQueryAssociatedCertificateData<T>(IFeederSyntheticTestJob<T> testJob, Func<T, bool> extraWhere = null)
      where T : ITestAuthenticationSettings, IIsActive
    {
      // Only the first certificate applied to a test is kept, and later ones are ignored. Because
      // the query orders by certificate Id, that is the one with the lowest Id.
      // The job hands out the EF context, so the EF query does the work.
      FeederUtilityEF.DoQueryAssociatedCertificateData(testJob, extraWhere);
    }

    #endregion
  }

  #endregion
}
