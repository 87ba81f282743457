/*
 * Builds lookup indexes over the feeder's site dictionary and keeps a targeting index for endpoint
 * scheduled tests. UpdateDictionaries walks every site under _lockDictionary. It fills in missing
 * division, client and contract package, then groups the sites into fresh maps that replace the
 * old fields at the end. DoCacheInsightHeaders stores on each site the Http-sourced custom test
 * data elements named by its insight indicators and tracepoints.
 * UpdateEndpointScheduledTestTargeting compares the eligible sites with the previous snapshot by
 * ChangeDate and edits a sonar group → (targeting type, id) → EndpointScheduledTestsTargeted index
 * through UpdateEndpointScheduledTestTargetingPerSite. ApplyEndpointScheduledTests then draws
 * sites round-robin from one entry of that index until its test budget runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
   public partial class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
   {
      #region class ContentZoneQueryResult
      /// <summary>
      /// Holder that pairs a content zone with one content zone rule.
      /// </summary>
      private class ContentZoneQueryResult
      {
         public EF.ContentZone ContentZone { get; set; }
         public EF.ContentZoneRule ContentZoneRule { get; set; }
      }
      #endregion

      #region class CustomTestDataElementQueryResult
      /// <summary>
      /// Holder that pairs a custom test data element with one of its associations.
      /// </summary>
      private class CustomTestDataElementQueryResult
      {
         public EF.CustomTestDataElement CustomTestDataElement { get; set; }

         public EF.CustomTestDataElementAssociation CustomTestDataElementAssoc { get; set; }
      }
      #endregion

      #region public
      /// <summary>
      /// All new maps are built in locals and then assigned to the fields by reference, so a reader
      /// of any one field always sees a complete map. If the site dictionary is empty, the sonar
      /// group and configuration fields become null, the division-to-sonar-group field becomes an
      /// empty map, and the client, division and partition maps are also empty.
      /// </summary>
      public void UpdateDictionaries()
      {
         LoggerTimer logTimer = new LoggerTimer(this.Log);
         DateTime utcNow = logTimer.UtcStartTime;
         int countDictionary = this.CountDictionary;
         int countDivisionToSitesPrevious = this.CountDivisionToSites;
         int countDivisionToSonarGroupSitesPrevious = ObjectUtility.SafeCount(_dictionaryDivisionToSonarGroupSites);

         // Initial capacities follow the previous sizes, with a floor of 101 (7 for partitions) to
         // limit rehashing. For example, 40 previous divisions gives capacity 101 and 500 gives
         // 500.
         Dictionary<int, List<FeederGlimpseSite>>
            newDictionaryDivisionToSites = new(Math.Max(101, countDivisionToSitesPrevious)),
            newDictionaryClientToSites = new(Math.Max(101, ObjectUtility.SafeCount(_dictionaryClientToSites))),
            newDictionaryPartitionToSites = new(Math.Max(7, ObjectUtility.SafeCount(_dictionaryPartitionToSites)))
            ;

         // The capacity is estimated as the site count times SonarToNonSonarRatio, rounded up,
         // capped at SonarGroupDictionarySizeMax and floored at 101. A null here, when there are
         // no sites, skips the whole grouping block below.
         Dictionary<int, List<FeederGlimpseSite>>? newDictionarySonarGroupToSites =
            0 < countDictionary
               ? new Dictionary<int, List<FeederGlimpseSite>>(Math.Max(101, Math.Min(SonarGroupDictionarySizeMax, (int)Math.Ceiling(countDictionary * SonarToNonSonarRatio))))
               : null;

         Dictionary<int, GlimpseSonarConfigurationData>? newDictionarySonarGroupConfigurations = null;

         // 1 + 2 × the previous division count leaves room for about twice as many divisions
         // before a resize.
         Dictionary<int, Dictionary<int, List<FeederGlimpseSite>>> newDictionaryDivisionToSonarGroup =
            new(Math.Max(101, 1 + (2 * countDivisionToSonarGroupSitesPrevious)));

         //just needed to keep the compiler happy
         Dictionary<int, List<FeederGlimpseSite>>? newDictionarySonarGroupToSitesForDivision;

         if (newDictionarySonarGroupToSites is not null)
         {
            int sonarGroupDictionarySize;

            List<FeederGlimpseSite>? sitesPerGroup;
            int divisionId,
               clientId;
            int? sonarGroupId;
            int partitionId;
            int sonarGroupDictionarySizeForDivisionPrevious;

            // The whole pass runs under _lockDictionary, so the site set cannot change while sites
            // are grouped and their Division, Client and package are filled in.
            lock (_lockDictionary)
            {
               foreach (FeederGlimpseSite site in this._dictionary.Values)
               {
                  // Division and Client are looked up only when not already set. A client is
                  // looked up only for a parent-client division, using the division's ObjectId as
                  // the client key. Failed lookups leave null.
                  site.Division = site.Division ?? ReportFeederDivisionJob.Instance?[site.DivisionId];
                  site.Client = site.Client ?? (site.Division?.IsParentClient ?? false ? FeederClientJob.Instance?[(int)(site.Division?.ObjectId ?? 0)] : null);
                  // The contract package is looked up only for sites without an explicit Package.
                  // It is looked up at the timer's start time, so every site is judged against the
                  // same instant.
                  if (site.Package == null)
                  {
                     site.PackageFromContract = site.Client?.LookupActiveContract(utcNow, site);
                  }

                  clientId = site.ClientId;
                  if (!newDictionaryClientToSites!.TryGetValue(clientId, out sitesPerGroup))
                  {
                     sitesPerGroup = new List<FeederGlimpseSite>();
                     newDictionaryClientToSites[clientId] = sitesPerGroup;
                  }
                  sitesPerGroup.Add(site);

                  divisionId = site.DivisionId;
                  if (!newDictionaryDivisionToSites!.TryGetValue(divisionId, out sitesPerGroup))
                  {
                     sitesPerGroup = new List<FeederGlimpseSite>();
                     newDictionaryDivisionToSites[divisionId] = sitesPerGroup;
                  }
                  sitesPerGroup.Add(site);

                  // Sites whose division could not be resolved are grouped under partition 0.
                  partitionId = site.Division?.PartitionId ?? 0;
                  if (!newDictionaryPartitionToSites!.TryGetValue(partitionId, out sitesPerGroup))
                  {
                     sitesPerGroup = new List<FeederGlimpseSite>();
                     newDictionaryPartitionToSites[partitionId] = sitesPerGroup;
                  }
                  sitesPerGroup.Add(site);

                  sonarGroupId = site.SonarGroupId;
                  // Sites without a sonar group stop here, so they appear only in the client,
                  // division and partition maps.
                  if (!sonarGroupId.HasValue) continue;

                  int sonarGroup = sonarGroupId.Value;
                  if (!newDictionarySonarGroupToSites!.TryGetValue(sonarGroup, out sitesPerGroup))
                  {
                     sitesPerGroup = new List<FeederGlimpseSite>();
                     newDictionarySonarGroupToSites[sonarGroup] = sitesPerGroup;
                  }
                  sitesPerGroup.Add(site);

                  // The per-division sonar group map is created on first use. It is sized from the
                  // same division's map in the previous build: 1 + 2 × that count, at least 101.
                  if (!newDictionaryDivisionToSonarGroup!.TryGetValue(divisionId, out newDictionarySonarGroupToSitesForDivision!))
                  {
                     sonarGroupDictionarySizeForDivisionPrevious = 0;
                     if (_dictionaryDivisionToSonarGroupSites?.TryGetValue(divisionId, out Dictionary<int, List<FeederGlimpseSite>>? dictionarySonarGroupToSitesForDivision) ?? false)
                     {
                        sonarGroupDictionarySizeForDivisionPrevious = dictionarySonarGroupToSitesForDivision.Count;
                     }

                     newDictionarySonarGroupToSitesForDivision = new(Math.Max(101, 1 + (2 * sonarGroupDictionarySizeForDivisionPrevious)));
                     newDictionaryDivisionToSonarGroup[divisionId] = newDictionarySonarGroupToSitesForDivision;
                  }

                  if (!newDictionarySonarGroupToSitesForDivision.TryGetValue(sonarGroup, out sitesPerGroup))
                  {
                     sitesPerGroup = new List<FeederGlimpseSite>();
                     newDictionarySonarGroupToSitesForDivision[sonarGroup] = sitesPerGroup;
                  }
                  sitesPerGroup.Add(site);
               } //for each group dictionary

            } //lock

            // Configurations are built after the lock is released, one
            // GlimpseSonarConfigurationData per sonar group from its site list. They stay null
            // when no site had a sonar group.
            sonarGroupDictionarySize = newDictionarySonarGroupToSites.Count;
            if (0 < sonarGroupDictionarySize)
            {
               newDictionarySonarGroupConfigurations = new(1 + (2 * sonarGroupDictionarySize));
               foreach (KeyValuePair<int, List<FeederGlimpseSite>> sonarGroupIdToSites in newDictionarySonarGroupToSites)
               {
                  newDictionarySonarGroupConfigurations[sonarGroupIdToSites.Key] = new GlimpseSonarConfigurationData(sonarGroupIdToSites.Value);
               }
            } //if we have at least one sonar group location

         } //if we need to dictionary sonar groups

         // Each field is replaced whole rather than edited in place, so lists handed out earlier
         // keep their old contents.
         _dictionaryClientToSites = newDictionaryClientToSites;
         _dictionaryDivisionToSites = newDictionaryDivisionToSites;
         _dictionaryPartitionToSites = newDictionaryPartitionToSites;

         _dictionarySonarGroupSites = newDictionarySonarGroupToSites;
         _dictionarySonarGroupConfigurations = newDictionarySonarGroupConfigurations;

         _dictionaryDivisionToSonarGroupSites = newDictionaryDivisionToSonarGroup;

         // The log counter is the number of sonar groups, and the suffix gives the number of
         // divisions that have at least one sonar-grouped site.
         logTimer.Counter = newDictionarySonarGroupConfigurations?.Count ?? 0;
         logTimer.Suffix = $"divisions={_dictionaryDivisionToSonarGroupSites.Count}";
         logTimer.Stop();
      }

      /// <summary>
      /// DoCacheInsightHeaders()
      /// http
      /// </summary>
      public void DoCacheInsightHeaders()
      {
         // Without the element job nothing is done, and each site keeps whatever header lists it
         // already had.
         if (_feederCustomTestDataElementJob is null)
         {
            return;
         }
         List<FeederGlimpseSite> allInstances;
         List<FeederCustomTestDataElement> listElementIndicators;
         List<FeederCustomTestDataElement> listElementTracepoints;
         FeederCustomTestDataElement? element;
         // A copy of the collection, taken under the lock; the loop below runs outside it.
         allInstances = GetDictionaryValuesList();
         foreach (FeederGlimpseSite site in allInstances)
         {
            // New lists are made for every site, so each site ends with non-null lists. They are
            // empty when its dictionaries are null or hold no Http elements.
            listElementIndicators = new List<FeederCustomTestDataElement>();
            listElementTracepoints = new List<FeederCustomTestDataElement>();
            if (site.DictionaryInsightIndicators is not null)
            {
               foreach (int id in site.DictionaryInsightIndicators.Values)
               {
                  element = this._feederCustomTestDataElementJob[id];
                  // The dictionary values are element ids. An id with no element counts as Unknown
                  // and is skipped, and only elements whose source type is Http are kept.
                  if ((element?.SourceType ?? AvailableCustomTestDataSourceType.Unknown) == AvailableCustomTestDataSourceType.Http)
                  {
                     listElementIndicators.Add(element!);
                  }
               }
            }
            site.ListHttpHeaderIndicators = listElementIndicators;

            if (site.DictionaryInsightTracepoints is not null)
            {
               foreach (int id in site.DictionaryInsightTracepoints.Values)
               {
                  element = this._feederCustomTestDataElementJob[id];
                  if ((element?.SourceType ?? AvailableCustomTestDataSourceType.Unknown) == AvailableCustomTestDataSourceType.Http)
                  {
                     listElementTracepoints.Add(element!);
                  }
               }
            }
            site.ListHttpHeaderTracepoints = listElementTracepoints;

         } //for each glimpse site
      }

      private void UpdateEndpointScheduledTestTargeting()
      {
         // Skipped when UseConnection is set or there is no state job, which leaves the existing
         // targeting index and snapshot as they were.
         if (this.UseConnection || _endpointScheduledTestStateDictionaryJob is null)
         {
            return;
         }

         LoggerTimer logTimer = new LoggerTimer(this.Log);

         IEnumerable<FeederGlimpseSite>? allInstances = null;
         List<FeederGlimpseSite>? listEndpointScheduledTestSites = null;
         Dictionary<int, FeederGlimpseSite>? dictionaryEndpointScheduledTestSites = null;
         int maxEndpointScheduledTestSites;

         int numUpdates = 0,
            numInserts = 0, numDeletes = 0;
         lock (_lockEndpointScheduledTestsTargeting)
         {
            // Under the targeting lock, the capacity is taken from the previous snapshot with a
            // floor of 1001, and the sonar group targeting map is created if missing so that the
            // per-site updates below can rely on it.
            maxEndpointScheduledTestSites = Math.Max(1001, ObjectUtility.SafeCount(_dictionaryEndpointScheduledTestsPrevious));
            _dictionarySonarGroupTargetingForEndpointScheduledTests ??= new(1001);
         }
         lock (_lockDictionary)
         {
            allInstances = this._dictionary?.Values;
         }

         if (allInstances is not null)
         {
            foreach(FeederGlimpseSite site in allInstances)
            {
               // A site takes part only if it is valid with targeted objects and active at the
               // timer's start time.
               if (!site.IsEndpointScheduledTestSiteValidWithTargetedObjects || !site.IsEndpointActiveByTime(logTimer.UtcStartTime, true))
               {
                  continue;
               }

               // The list and dictionary are created on the first eligible site. With none, the
               // dictionary stays null and every previous site is counted as a removal below.
               if (listEndpointScheduledTestSites is null)
               {
                  listEndpointScheduledTestSites = new(maxEndpointScheduledTestSites);
                  dictionaryEndpointScheduledTestSites = new(maxEndpointScheduledTestSites);
               }

               listEndpointScheduledTestSites.Add(site);
               dictionaryEndpointScheduledTestSites![site.Id] = site;
            }
         }

         int countEndpointScheduledTestSites = listEndpointScheduledTestSites?.Count ?? 0;

         FeederGlimpseSite? sitePrev;
         int index;
         for (index = 0; index < countEndpointScheduledTestSites; ++index)
         {
            FeederGlimpseSite siteCur = listEndpointScheduledTestSites![index];
            sitePrev = null;
            _dictionaryEndpointScheduledTestsPrevious?.TryGetValue(siteCur.Id, out sitePrev);
            // An equal ChangeDate means the index already reflects this site. With no previous
            // entry the left side is null, which matches only if the current ChangeDate is also
            // null.
            if (sitePrev?.ChangeDate == siteCur.ChangeDate)
            {
               continue;
            }

            // The old version is removed and the new one added within one hold of the lock, so
            // other code taking the same lock never sees the site missing in between.
            lock (_lockEndpointScheduledTestsTargeting)
            {
               if (sitePrev is not null)
               {
                  ++numUpdates;
                  UpdateEndpointScheduledTestTargetingPerSite(sitePrev, false);
               }
               else
               {
                  ++numInserts;
               }
               UpdateEndpointScheduledTestTargetingPerSite(siteCur, true);
            }
         }

         IEnumerable<FeederGlimpseSite>? sitesPrev = _dictionaryEndpointScheduledTestsPrevious?.Values;
         if (sitesPrev is not null)
         {
            foreach (var sitePrevToTest in sitesPrev)
            {
               // Previous sites that are no longer eligible are removed. For example, previous
               // {1,2,3} and current {2,3,4} gives one insert (4) and one removal (1), and 2 and 3
               // count as updates only if their ChangeDate changed.
               if (dictionaryEndpointScheduledTestSites?.ContainsKey(sitePrevToTest.Id) == true)
               {
                  continue;
               }
               ++numDeletes;
               lock (_lockEndpointScheduledTestsTargeting)
               {
                  UpdateEndpointScheduledTestTargetingPerSite(sitePrevToTest, false);
               }
            }
         } //if we have previous sites

         // The current eligible set becomes the baseline for the next run; it is null when nothing
         // was eligible.
         _dictionaryEndpointScheduledTestsPrevious = dictionaryEndpointScheduledTestSites;

         logTimer.Counter = countEndpointScheduledTestSites;

         // The suffix is appended to, giving for example "inserts=3; updates=1; removals=2". A
         // separator is added only when text is already there.
         bool addInserts = 0 < numInserts
            , addUpdates = 0 < numUpdates
            , addRemoves = 0 < numDeletes;
         if (addInserts || addUpdates || addRemoves)
         {
            if (addInserts)
            {
               logTimer.Suffix += $"inserts={numInserts:n0}";
            }
            if (addUpdates)
            {
               logTimer.Suffix += $"{(logTimer.Suffix?.Length > 0 ? "; " : string.Empty)}updates={numUpdates:n0}";
            }
            if (addRemoves)
            {
               logTimer.Suffix += $"{(logTimer.Suffix?.Length > 0 ? "; " : string.Empty)}removals={numDeletes:n0}";
            }
         }
         logTimer.Stop();

      } //UpdateEndpointScheduledTestTargeting()

      /// <summary>
      /// Keeps the index sonar group → (targeting type byte, targeted id) → sites. With add set,
      /// the site is appended to the entry for each of its targeted ids. Otherwise it is removed
      /// from them, and empty entries and groups are pruned. For example, a site in sonar group 5
      /// with ids {10, 11} touches entries (type,10) and (type,11) of group 5. Sites without a
      /// sonar group or without targeted ids are ignored.
      /// </summary>
      private void UpdateEndpointScheduledTestTargetingPerSite(FeederGlimpseSite site, bool add)
      {
         int? sonarGroupId = site.SonarGroupId;
         if (!sonarGroupId.HasValue) return;

         byte targetingType = (byte)site.EndpointTargetedObjectType;
         HashSet<long>? hashSet = site.EndpointTargetedObjectIds;
         int count = hashSet?.Count ?? 0;
         if (count == 0) return;

         int sonarGroup = sonarGroupId.Value;
         // When removing and the group has no entry, there is nothing to remove.
         if (!_dictionarySonarGroupTargetingForEndpointScheduledTests.TryGetValue(sonarGroup, out Dictionary<(byte targetingType, long targetingId), EndpointScheduledTestsTargeted>? typeTargeting) && !add)
         {
            return;
         }

         if (add)
         {
            if (typeTargeting is null)
            {
               typeTargeting = new Dictionary<(byte targetingType, long targetingId), EndpointScheduledTestsTargeted>();
               _dictionarySonarGroupTargetingForEndpointScheduledTests.Add(sonarGroup, typeTargeting);
            }

            foreach (long id in hashSet!)
            {
               ValueTuple<byte, long> gid = new ValueTuple<byte, long>(targetingType, id);
               if (!typeTargeting.TryGetValue(gid, out EndpointScheduledTestsTargeted? siteTargeting))
               {
                  siteTargeting = new EndpointScheduledTestsTargeted();
                  typeTargeting.Add(gid, siteTargeting);
               }
               siteTargeting.Add(site);
            }
         }
         else
         {
            foreach (long id in hashSet!)
            {
               ValueTuple<byte, long> gid = new ValueTuple<byte, long>(targetingType, id);
               if (typeTargeting!.TryGetValue(gid, out EndpointScheduledTestsTargeted? siteTargeting))
               {
                  siteTargeting.Remove(site); //kludge - for updates we essentially pass in the old and new version of site
                  if (siteTargeting.CountSites == 0) typeTargeting.Remove(gid);
               }
            }
            // The group is dropped when its last entry goes, so the map holds only sonar groups
            // that still have targets.
            if (typeTargeting!.Count == 0) _dictionarySonarGroupTargetingForEndpointScheduledTests.Remove(sonarGroup);
         }

      } //UpdateEndpointScheduledTestTargetingPerSite()

      /// <summary>
      /// Pulls sites in round-robin order from the entry. Each site for which the state job accepts
      /// a Requested state uses one unit of maxTestsRemaining and is added to the run-once list,
      /// which is created on first use. Rejected sites use no budget. The loop ends when the budget
      /// reaches zero or GetNextSite has come back to where this call started, so each site is
      /// tried at most once per call.
      /// </summary>
      private void ApplyEndpointScheduledTests(DateTime utcNow, long deviceId, Int32 locationId, List<Int64>? labelIds, EndpointScheduledTestsTargeted scheduledTestsTargeted, ref List<GlimpseEndpointRunOnceTest>? listScheduledTestsToRun, ref int maxTestsRemaining)
      {
         int? sitesIndexFirst = null;

         while (0 < maxTestsRemaining)
         {
            FeederGlimpseSite? siteNextToTest = scheduledTestsTargeted.GetNextSite(ref sitesIndexFirst);
            if (siteNextToTest is null) return;

            if (_endpointScheduledTestStateDictionaryJob!.ApplyScheduledTestState(utcNow, siteNextToTest, deviceId, locationId, labelIds
               , GlimpseEndpointScheduledTestStateData.DeviceTestState.Requested, false, false))
            {
               --maxTestsRemaining;
               listScheduledTestsToRun ??= new();
               listScheduledTestsToRun.Add(new GlimpseEndpointRunOnceTest(utcNow, siteNextToTest));
            } //if applied the scheduled test
         }
      }
      #endregion

      #region EndpointScheduledTestsTargeted
      /// <summary>
      /// A list of sites plus a round-robin cursor that persists between calls, so each draw
      /// resumes where the last one stopped. The list and cursor are guarded by _lockObject, while
      /// CountSites reads the counter without the lock.
      /// </summary>
      internal class EndpointScheduledTestsTargeted : IMonitorContent
      {
         private List<FeederGlimpseSite> _listSites = new();
         private int _countSites = 0;
         private int _index = 0;

         private object _lockObject = new();

         internal int CountSites { get { return _countSites; } }
         internal int Index { get { lock (_lockObject) { return _index; } } }

         internal EndpointScheduledTestsTargeted()
         {}

         /// <summary>
         /// Merges several entries into one list of distinct sites using a HashSet. A null or empty
         /// input leaves the list empty.
         /// </summary>
         internal EndpointScheduledTestsTargeted(Dictionary<long, EndpointScheduledTestsTargeted> groupTargeted)
         {
            if ((groupTargeted?.Count ?? 0) == 0)
            {
               return;
            }
            HashSet<FeederGlimpseSite> hashSiteUnion = new();
            foreach (EndpointScheduledTestsTargeted test in groupTargeted!.Values)
            {
               hashSiteUnion.UnionWith(test._listSites);
            }

            _listSites = hashSiteUnion.ToList();
            _countSites = _listSites.Count;
         }

         /// <summary>
         /// Renders one table row per site, holding a monitor anchor for the site id. The list is
         /// read under the lock so it cannot change during enumeration.
         /// </summary>
         public string? GetMonitorContent(MonitorFormat format)
         {
            HtmlWriter html = new();
            html.Table();
            lock (_lockObject)
            {
               foreach (var site in _listSites)
               {
                  html.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance!, site.Id)).TrEnd();
               }
            }
            html.TableEnd();
            return html.ToString();
         } //GetMonitorContent()

         internal FeederGlimpseSite? GetNextSite(ref int? indexFirst)
         {
            FeederGlimpseSite? site = null;
            lock (_lockObject)
            {
               // The cursor wraps to 0 when it is past the end, for example after removals have
               // shortened the list. With an empty list it stays at 0 and null is returned.
               if (_index >= _countSites)
               {
                  _index = 0;
               }

               if (_index < _countSites)
               {
                  // The first call of a pass records the starting index, and later calls return
                  // null once the cursor comes back to it. For example, with 3 sites and the
                  // cursor at 1, successive calls return sites 1, 2, 0 and then null.
                  if (!indexFirst.HasValue)
                  {
                     indexFirst = _index;
                     site = _listSites[_index++];
                  }
                  else if(indexFirst.Value != _index)
                  {
                     site = _listSites[_index++];
                  }
               }
            }
            return site;
         }

         internal void Add(FeederGlimpseSite site)
         {
            lock (_lockObject)
            {
               // The counter is changed together with the list under the same lock, so CountSites
               // follows the list size without taking the lock itself.
               _listSites.Add(site);
               ++_countSites;
            }
         }

         internal void Remove(FeederGlimpseSite site)
         {
            lock (_lockObject)
            {
               // List.Remove deletes only the first matching occurrence of the site.
               _listSites.Remove(site);
               --_countSites;
            }
         }
      }

      #endregion

   } //class FeederGlimpseSiteJob

}
