/*
 * Loads site rows from the database into the feeder dictionary, then builds each site's related
 * data. In delta mode it reads a change-date window around the last stored change date. In full
 * mode it reads active sites, plus recently changed inactive sites when that is allowed. After a
 * successful read it rebuilds derived dictionaries, caches, endpoint scheduled test targeting, and
 * a max page views per session snapshot that callers drain as deltas. It also serves HTML monitor
 * pages for cached URLs, sonar group configuration and endpoint scheduled tests, and keeps a
 * per-site URL cache under _lockCache that CacheUrl fills and UrlMatchesSite consults.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.FileSystem;
using MivoRia.Common.Interfaces.ProtoBuf;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
    {
        /// <summary>
        /// Builds this run's item list from site rows, and in delta mode from deleted-object IDs.
        /// It then runs the related queries and advances the stored max change date. All
        /// post-processing happens only when the list is non-empty and, in delta mode, at least one
        /// site row was read.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool oIsDelta = CurrentIsDelta;
            // The timer's start time anchors every time bound in this run, so the window and the
            // watermark cap all come from one instant.
            LoggerTimer loggerTimer = new LoggerTimer(Log, string.Concat("(", oIsDelta ? "delta" : "full", ")"));
            IDbConnection oConnection = Connection;
            IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);

            IQueryable<GlimpseSite> glimpseSites = dataContext.GlimpseSite;
            FeederGlimpseSite feederGlimpseSite;

            IQueryable<GlimpseSite> activeAndInactiveGlimpseSites;
            DateTime utcQueryStart = loggerTimer.UtcStartTime;
            // The upper bound reaches a buffer past the run's start. Rows stamped slightly ahead
            // of this clock are still read. For example, a start of 12:00:00 with a 30-second
            // buffer gives a bound of 12:00:30.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            // Highest change date among the added sites. After the run it becomes the next delta's
            // lower bound, capped at utcQueryStart so rows dated inside the future buffer cannot
            // move the watermark past the start. It stays MinValue when no site was added, which
            // leaves the stored value untouched.
            DateTime maxChangeDateOfActiveOrInactiveSites = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            // In a full load with inactive sites allowed, an inactive site is kept only if it
            // changed after this cutoff, which is measured back from utcQueryEnd.
            DateTime minInactiveChangeDate = utcQueryEnd - _spanMaxInactiveChangeDateAgeInDays;
            DateTime deletedObjectTrackerMaxRowVersionNoFeedBackwardsBuffer = DateTime.MinValue;
            List<long> listDeletedObjectIds = null;

            // Set only in delta mode. A delta that returns only deleted IDs and no site rows
            // therefore skips processing and does not update the last-feed time.
            var haveProcessedItem = false;
            // The delta window starts a buffer before the previous watermark, so it overlaps the
            // prior window. Rows committed late with slightly older change dates are then still
            // picked up.
            var maxChangeDatePrevUtcMinusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            // This must run before the loop, which looks up each site's default app in
            // _dictionaryGlimpseSonarDefaultApps.
            QuerySonarDefaultApps();

            if (oIsDelta)
            {
                // Delta window is half-open: [previous watermark minus buffer, utcQueryEnd).
                activeAndInactiveGlimpseSites = glimpseSites.Where(c => c.ChangeDate >= maxChangeDatePrevUtcMinusBuffer
                    && c.ChangeDate < utcQueryEnd);
            }
            else if (_allowInactiveSites)
            {
                // Status 0 sites are always kept. Any other site is kept only if it changed on or
                // after minInactiveChangeDate.
                activeAndInactiveGlimpseSites = glimpseSites.Where(c => c.StatusTypeId == 0
                    || c.ChangeDate >= minInactiveChangeDate);
            }
            else
            {
                activeAndInactiveGlimpseSites = glimpseSites.Where(c => c.StatusTypeId == 0);
            }

            // The Where predicate runs as part of the query. AsEnumerable makes the rest of the
            // loop work on materialized rows in memory.
            foreach (GlimpseSite glimpseSite in activeAndInactiveGlimpseSites.AsEnumerable())
            {
                // This is set before the default-app check, so even a row skipped below counts as
                // processed.
                if (oIsDelta) haveProcessedItem = true;
                if (!glimpseSite.SonarDefaultAppId.HasValue)
                {
                    feederGlimpseSite = new FeederGlimpseSite(glimpseSite);
                }
                else
                {
                    // A site whose default app ID has no loaded entry is dropped for this run. It
                    // is not added and does not advance the change-date watermark.
                    if (!_dictionaryGlimpseSonarDefaultApps.TryGetValue(glimpseSite.SonarDefaultAppId.Value, out GlimpseSonarDefaultApp glimpseSonarDefaultApp))
                    {
                        continue;
                    }

                    feederGlimpseSite = new FeederGlimpseSite(glimpseSite, glimpseSonarDefaultApp);
                }

                // Orchestra Benchmark Test Client
                if (OrchestraBenchmarkTestClients.Count > 0
                        && feederGlimpseSite.IsEndpointScheduledTestSite
                        && (int)feederGlimpseSite.EndpointMonitorType == (int)AvailableMonitorType.ServerScheduledMetric)
                {
                    // A site is reclassified only when its division is a parent client listed in
                    // OrchestraBenchmarkTestClients. Such sites are also marked to share data.
                    var feederDivision = FeederDivisionJob.Instance[feederGlimpseSite.DivisionId];
                    if (feederDivision != null && feederDivision.IsParentClient
                            && OrchestraBenchmarkTestClients.Contains(feederDivision.ObjectId))
                    {
                        feederGlimpseSite.GlimpseSiteType = AvailableGlimpseSiteType.OrchestraBenchmarkClient;
                        feederGlimpseSite.DoShareData = true;
                    }
                }

                Add(feederGlimpseSite);
                // Only sites that were actually added feed the watermark. Deleted IDs added below
                // do not.
                if (feederGlimpseSite.ChangeDate > maxChangeDateOfActiveOrInactiveSites)
                    maxChangeDateOfActiveOrInactiveSites = feederGlimpseSite.ChangeDate;
            }

            if (oIsDelta)
            {
                // Deleted site IDs are read from the change log over the same window as the site
                // rows. Each ID is added as an item built from the ID alone.
                listDeletedObjectIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcMinusBuffer,
                    utcQueryEnd, AvailableObjectType.GlimpseSite, oConnection, Log, ref deletedObjectTrackerMaxRowVersionNoFeedBackwardsBuffer);

                if (listDeletedObjectIds != null)
                {
                    foreach (long currentDeletedObjectId in listDeletedObjectIds)
                    {
                        feederGlimpseSite = new FeederGlimpseSite((int)currentDeletedObjectId);
                        Add(feederGlimpseSite);
                    }
                }
            }

            // The count includes both site rows and deleted-ID items.
            int countProcessed = CountList;
            if ((0 < countProcessed) && (!oIsDelta || haveProcessedItem))
            {
                if (AssociatedObjectsOptimizedQueryEnabled)
                {
                    // ProcessList may lower the count. If it returns 0, the related queries below
                    // are skipped, but the watermark and last-feed time are still updated.
                    countProcessed = ProcessList(countProcessed, oIsDelta);
                }
                if (countProcessed > 0)
                {
                    if (AssociatedObjectsOptimizedQueryEnabled)
                    {
                        // Related objects are fetched through a fresh data context for this
                        // connection.
                        DoOptimizedQueryGlimpseSiteAssociatedObjects(FeederUtilityEF.GetHawkDataContextEF(Connection));
                    }
                    else
                    {
                        // Sub-Items
                        DoGlimpseSitePackageQuery();
                        DoGlimpseSitePageGroupQuery();
                        DoGlimpseSiteVariationQuery();
                        DoGlimpseSiteInsightQuery();
                        DoGlimpseSiteDataViewQuery();
                        DoGlimpseSiteContentZoneQuery();
                        DoQueryApiEndpointAssociations();  // Must be called after query for Sites
                        DoGlimpseSiteScheduledTargetingQuery();
                        DoGlimpseSiteAssociatedGlimpseSiteBenchmarkQuery();
                    }
                }

                // Update Dictionary MaxChangeDate
                if (!maxChangeDateOfActiveOrInactiveSites.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateOfActiveOrInactiveSites));

                // The last-feed time is recorded per mode, and only for runs that passed the check
                // above.
                UpdateLastFeedUtc(oIsDelta);

                // The timer reports the processed count only when processing ran. Otherwise it
                // stops with its counter untouched.
                loggerTimer.Counter = countProcessed;
            }

            loggerTimer.Stop();
        }

        /// <summary>
        /// Runs only after the base read succeeds. When no connection is used, it first refreshes
        /// associated models. It then rebuilds the derived dictionaries and the insight header
        /// cache, updates targeting, and publishes a new page-views snapshot.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool returnValue = base.DoWorkReading();

            if (returnValue && !UseConnection) FeederAssociatedModelJob.Instance?.UpdateAssociatedModels();

            if (returnValue)
            {
                UpdateDictionaries();
                DoCacheInsightHeaders();
                UpdateEndpointScheduledTestTargeting();
                GlimpseSiteMaxPageViewsPerSessionDictionary newestGlimpseSiteMaxPageViewsPerSessionDictionary;
                // The snapshot is built under the dictionary lock and then swapped in under its
                // own lock. Readers of GetAndResetMaxPageViewsPerSessionDeltas wait only for the
                // reference swap, not for the build.
                lock (_lockDictionary)
                {
                    newestGlimpseSiteMaxPageViewsPerSessionDictionary = new GlimpseSiteMaxPageViewsPerSessionDictionary(_dictionary);
                }
                lock (_lockMaxPageViewsPerSessionDictionary)
                {
                    _newestGlimpseSiteMaxPageViewsPerSessionDictionary = newestGlimpseSiteMaxPageViewsPerSessionDictionary;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// A successful full read clears the entire cache, for all sites, through ClearCache(null).
        /// </summary>
        protected override bool DoWorkReadingFull()
        {
            bool blnReturn = base.DoWorkReadingFull();
            if (blnReturn) ClearCache(null);

            return blnReturn;
        }

        /// <summary>
        /// Before each delta item is finalized, cached data for its site ID is cleared, so stale
        /// cached URLs do not outlive a changed or deleted site.
        /// </summary>
        protected override void PreFinalizeDictionaryDeltaItem(FeederGlimpseSite item)
        {
            ClearCacheForSite(item.Id);
        }

        protected override DateTime GetChangeDate(FeederGlimpseSite value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor IDs come in as long and are narrowed to the int key of this dictionary.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// The "d" and "g" parameters are registered first, because GetCustomMonitorResults filters
        /// by them. The extra search rows exist only on a measurement server; elsewhere this
        /// returns null.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            // Must first add additional MonitorParameters
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter("d", "Division-ID", default(MonitorParameter.DataType), null, 0, true, false));
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter("g", "Sonar-Group-ID", default(MonitorParameter.DataType), null, 0, true, false));

            string returnValue = null;
            if (_feederMachineJob?.ServerApplicationType == AvailableApplicationType.MeasurementServer)
            {
                var sb = new HtmlWriter();
                sb.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterCache, "Cached-URLs-by-Site-ID"));
                sb.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterCacheAll, "Cached-URLs-ALL", MonitorParameter.DataType.Boolean));
                sb.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterSonarGroupIdConfiguration, "Configuration-by-Sonar-Group-ID"));
                sb.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterEndpointScheduledTests, "Endpoint-Scheduled-Tests", MonitorParameter.DataType.Boolean));
                returnValue = sb.ToString();
            }

            return returnValue;
        }

        /// <summary>
        /// Picks the first matching page. The cached-URL page is chosen for a positive site ID that
        /// has cached URLs, or for cache-all set to "1". An input like Cache=0 fails the positive
        /// check and moves on to the cache-all test. Requests matching no special page go to the
        /// base results.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            int cacheSiteId = 0;
            List<string> cacheUrls = null;

            string parameter;
            MonitorFormat format = MonitorFormat.Html;  // Currently Only supports Html

            if ((parameters != null && parameters.TryGetValue(MonitorParameterCache, out parameter)
                    && int.TryParse(parameter, out cacheSiteId) && 0 < cacheSiteId && FindCachedSiteUrls(cacheSiteId, out cacheUrls))
                || (parameters != null && parameters.TryGetValue(MonitorParameterCacheAll, out parameter)
                    && string.Equals(parameter, "1")))
            {
                // cacheSiteId may hold a parsed ID even when no URLs were found. The page method
                // treats a null list as the all-sites view.
                return GetMonitorResultsCachedUrls(format, cacheSiteId, cacheUrls);
            }
            else if (parameters != null && parameters.TryGetValue(MonitorParameterSonarGroupIdConfiguration, out parameter)
                    && int.TryParse(parameter, out int sonarGroupId) && LookupSonarGroupConfiguration(sonarGroupId, out GlimpseSonarConfigurationData config))
            {
                // Reached only when the group ID parses and a configuration is found for it. An
                // unknown group falls through to the later checks.
                return GetMonitorResultsSonarConfiguration(format, config, sonarGroupId);
            }
            else if (parameters != null && parameters.TryGetValue(MonitorParameterEndpointScheduledTests, out parameter)
                    && string.Equals(parameter, "1"))
            {
                return GetMonitorResultsEndpointScheduledTests(format);
            }

            return base.GetMonitorResults(parameters, responseContext);
        }

        /// <summary>
        /// Renders either one site's cached URLs or a table of all sites with their cached URL
        /// counts. Each site in that table links back to its own page.
        /// </summary>
        private string GetMonitorResultsCachedUrls(MonitorFormat format, int cacheSiteId, List<string> urls)
        {
            // A null list means the all-sites view, even if a site ID was parsed.
            if (urls == null) cacheSiteId = 0;
            var sb = new HtmlWriter();
            sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}:{1}={2}",
                MonitorQuerySingleton.GetMonitorAnchor(this), MonitorParameterCache, 0 < cacheSiteId ? cacheSiteId.ToString() : MonitorParameterCacheAll)));
            sb.Table().TableKeyValueHeader();
            if (0 < cacheSiteId)
            {
                // URL rows follow the copied set's order, which is not sorted.
                sb.TableKeyValueRecord("Count", urls.Count).Tr().Td("URLs").Td().Table();
                foreach (string url in urls) sb.Tr().Td(url).TrEnd();
            }
            else
            {
                // Counts are copied under the lock and rendered afterwards. The SortedDictionary
                // lists sites in ascending ID order.
                SortedDictionary<int, int> sortedDictionarySitesByCachedUrlCount = new SortedDictionary<int, int>();
                lock (_lockCache)
                {
                    foreach (KeyValuePair<int, HashSet<string>> kvpSiteIdHashSetUrl in _dictionarySiteToStoredUrls)
                        sortedDictionarySitesByCachedUrlCount[kvpSiteIdHashSetUrl.Key] = kvpSiteIdHashSetUrl.Value.Count;
                }
                sb.TableKeyValueRecord("Count", sortedDictionarySitesByCachedUrlCount.Count);
                sb.Tr().Td("Sites").Td().Table().Tr().Th("Site-ID").Th("Count-URLs").TrEnd();
                foreach (KeyValuePair<int, int> kvpSiteIdCount in sortedDictionarySitesByCachedUrlCount)
                    sb.TableKeyValueRecord(MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterCache}={kvpSiteIdCount.Key}", kvpSiteIdCount.Key), kvpSiteIdCount.Value);
            }
            // Both branches opened a nested table inside a cell. This closes the nested table, the
            // cell, the row, and the outer table.
            sb.TableEnd().TdEnd().TrEnd().TableEnd();
            sb.BodyEndHtmlEnd();

            return sb.ToString();
        }

        /// <summary>
        /// Renders a sonar group's configuration and active device count, plus a table of its
        /// endpoint scheduled test targets by device, location or label value when any exist.
        /// </summary>
        private string GetMonitorResultsSonarConfiguration(MonitorFormat format, GlimpseSonarConfigurationData config, int sonarGroupId)
        {
            var sb = new HtmlWriter();
            sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}:{1}={2}",
                MonitorQuerySingleton.GetMonitorAnchor(this), MonitorParameterSonarGroupIdConfiguration, sonarGroupId)));
            sb.Table().TableKeyValueHeader();
            sb.TableKeyValueRecord("Sonar-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, sonarGroupId));
            sb.Append(config.GetMonitorContent(format));

            // Shows 0 when the device feeder instance is not available.
            int countActiveGlimpseSonarDevice = FeederGlimpseSonarDeviceJob.Instance?.GetCountOfActiveDevicesForSonarGroup(sonarGroupId) ?? 0;
            sb.TableKeyValueRecord("Active-Devices", countActiveGlimpseSonarDevice);
            // The targeting dictionary is read under the same lock the endpoint scheduled tests
            // page uses, so enumeration sees a consistent state.
            lock (_lockEndpointScheduledTestsTargeting)
            {
                Dictionary<(byte, long), EndpointScheduledTestsTargeted> dictionaryEndpointScheduledTestTargetedByDeviceOrLocation = null;
                // The nested targets row is written only when the group has an entry with at least
                // one target.
                if ((_dictionarySonarGroupTargetingForEndpointScheduledTests?.TryGetValue(sonarGroupId, out dictionaryEndpointScheduledTestTargetedByDeviceOrLocation) ?? false)
                        && 0 < (dictionaryEndpointScheduledTestTargetedByDeviceOrLocation?.Count ?? 0))
                {
                    sb.Tr().Td($"Targets-By-Device-Or-Location-Or-Label-Value ({dictionaryEndpointScheduledTestTargetedByDeviceOrLocation.Count})").Td().Table().Tr().Th("Object-Type").Th("Device<br/>or<br/>Location-ID").Th("Count<br/>Endpoint<br/>Scheduled-Tests").Th("Endpoint<br/>Scheduled-Tests").TrEnd();
                    foreach (KeyValuePair<(byte, long), EndpointScheduledTestsTargeted> kvpDeviceOrLocation in dictionaryEndpointScheduledTestTargetedByDeviceOrLocation)
                    {
                        // The key's first item is the object type stored as a byte, and the second
                        // is the target's ID. Only location IDs are rendered as links to the
                        // location feeder.
                        var objectType = (AvailableObjectType)kvpDeviceOrLocation.Key.Item1;
                        EndpointScheduledTestsTargeted endpointScheduledTestsTargeted = kvpDeviceOrLocation.Value;

                        sb.Tr().Td(objectType.ToString()).Td(objectType == AvailableObjectType.GlimpseSonarLocation
                            ? MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarLocationJob.Instance, kvpDeviceOrLocation.Key.Item2).ToString()
                            : kvpDeviceOrLocation.Key.Item2.ToString()).Td(endpointScheduledTestsTargeted.CountSites).Td(endpointScheduledTestsTargeted.GetMonitorContent(format)).TrEnd();
                    }
                    sb.TableEnd().TdEnd().TrEnd();
                }
            }
            sb.TableEnd();
            sb.BodyEndHtmlEnd();

            return sb.ToString();
        }

        /// <summary>
        /// Renders the total endpoint scheduled test count, then one row per sonar group with its
        /// targets table.
        /// </summary>
        private string GetMonitorResultsEndpointScheduledTests(MonitorFormat format)
        {
            var sb = new HtmlWriter();
            sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}:{1}",
                MonitorQuerySingleton.GetMonitorAnchor(this), MonitorParameterEndpointScheduledTests)));
            sb.Table().TableKeyValueHeader();
            sb.TableKeyValueRecord("Count-Endpoint-Scheduled-Tests", CountEndpointScheduledTests);
            lock (_lockEndpointScheduledTestsTargeting)
            {
                int countSonarGroupsWithTargeting = _dictionarySonarGroupTargetingForEndpointScheduledTests?.Count ?? 0;
                sb.Tr().Td($"Sonar-Group based<br/>Targets-By-Device-Or-Location ({countSonarGroupsWithTargeting})").Td();
                // With no groups, the cell is closed empty.
                if (0 < countSonarGroupsWithTargeting)
                {
                    sb.Table().Tr().Th("Sonar-Group<br/>ID").Th("Targets-By-Device-or-Location-or-Label-Value").TrEnd();
                    foreach (KeyValuePair<int, Dictionary<(byte, long), EndpointScheduledTestsTargeted>> kvpSonarGroupIdTargeting in _dictionarySonarGroupTargetingForEndpointScheduledTests)
                    {
                        sb.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, kvpSonarGroupIdTargeting.Key)).Td();
                        Dictionary<(byte, long), EndpointScheduledTestsTargeted> dictionaryEndpointScheduledTestTargetedByDeviceOrLocation = kvpSonarGroupIdTargeting.Value;
                        if (0 < (dictionaryEndpointScheduledTestTargetedByDeviceOrLocation?.Count ?? 0))
                        {
                            sb.Table().Tr().Th("Object-Type-Id").Th("Device<br/>or<br/>Location-ID<br/>or<br/>Label-Value-ID").Th("Count<br/>Endpoint<br/>Scheduled-Tests").Th("Endpoint<br/>Scheduled-Tests").TrEnd();
                            foreach (KeyValuePair<(byte, long), EndpointScheduledTestsTargeted> kvpDeviceOrLocation in dictionaryEndpointScheduledTestTargetedByDeviceOrLocation)
                            {
                                var objectType = (AvailableObjectType)kvpDeviceOrLocation.Key.Item1;
                                EndpointScheduledTestsTargeted endpointScheduledTestsTargeted = kvpDeviceOrLocation.Value;

                                sb.Tr().Td(objectType.ToString()).Td(objectType == AvailableObjectType.GlimpseSonarLocation
                                    ? MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarLocationJob.Instance, kvpDeviceOrLocation.Key.Item2).ToString()
                                    : kvpDeviceOrLocation.Key.Item2.ToString()).Td(endpointScheduledTestsTargeted.CountSites).Td(endpointScheduledTestsTargeted.GetMonitorContent(format)).TrEnd();
                            }
                            sb.TableEnd();
                        }
                        else
                        {
                            // A group with no targets gets a space, so its cell is not empty.
                            sb.Space();
                        }
                        sb.TdEnd().TrEnd();
                    }
                    sb.TableEnd();
                }
                sb.TdEnd().TrEnd();
            }
            sb.TableEnd();
            sb.BodyEndHtmlEnd();

            return sb.ToString();
        }

        /// <summary>
        /// Narrows the monitor list by division ("d") or, failing that, by sonar group ("g"). The
        /// division filter wins when both are positive. An empty list is filled by lookup. A
        /// non-empty list has non-matching items removed in place.
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederGlimpseSite> listItems, ref string extraTitleInfo)
        {
            int countSitesMatch = listItems?.Count ?? 0;
            var divisionId = 0;
            var sonarGroupIdFilter = 0;
            if (parameters.TryGetValue("d", out string parameter)) int.TryParse(parameter, out divisionId);
            if (parameters.TryGetValue("g", out parameter)) int.TryParse(parameter, out sonarGroupIdFilter);

            if (0 < divisionId)
            {
                // Appends to the title with "|" if it already has text, or ":" otherwise. For
                // example, "" with division 42 gives ":division=42", and "x" gives
                // "x|division=42".
                extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}", extraTitleInfo, !string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":", divisionId);

                // If no current List, look them up
                if (countSitesMatch == 0)
                {
                    LookupSitesByDivisionId(divisionId, out listItems);
                }
                else
                {
                    // RemoveAt(i--) plus the count decrement keep the index aligned. For [A(d1),
                    // B(d2), C(d1)] filtered by d1, B is removed at i=1, i drops back to 0, and
                    // the next pass checks C at index 1.
                    for (int i = 0; i < countSitesMatch; i++)
                    {
                        FeederGlimpseSite item = listItems[i];
                        if (divisionId != item.DivisionId)
                        {
                            listItems.RemoveAt(i--);
                            countSitesMatch--;
                        }
                    }
                }
            }
            else if (0 < sonarGroupIdFilter)
            {
                extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}sonar_group={2}", extraTitleInfo, !string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":", sonarGroupIdFilter);

                // If no current List, look them up
                if (countSitesMatch == 0)
                {
                    LookupSonarGroupSites(sonarGroupIdFilter, out listItems);
                }
                else
                {
                    // Same in-place removal as the division filter, matched on SonarGroupId.
                    for (int i = 0; i < countSitesMatch; i++)
                    {
                        FeederGlimpseSite item = listItems[i];
                        if (sonarGroupIdFilter != item.SonarGroupId)
                        {
                            listItems.RemoveAt(i--);
                            countSitesMatch--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it freely. Returns false
        /// when the site has no entry or an empty set.
        /// </summary>
        public bool FindCachedSiteUrls(int siteId, out List<string> listUrls)
        {
            listUrls = null;
            lock (_lockCache)
            {
                if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out HashSet<string> cachedUrls)
                        && (cachedUrls?.Count ?? 0) > 0)
                {
                    listUrls = new List<string>(cachedUrls);
                }
            }
            return listUrls != null;
        }

        /// <summary>
        /// The first call returns the full site-to-config map. Later calls return only the changes
        /// since the snapshot handed out last time. Either way the current snapshot becomes the
        /// baseline. The result is null before any snapshot exists.
        /// </summary>
        public Dictionary<int, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig> GetAndResetMaxPageViewsPerSessionDeltas()
        {
            lock (_lockMaxPageViewsPerSessionDictionary)
            {
                Dictionary<int, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig> returnValue;
                if (_oldestGlimpseSiteMaxPageViewsPerSessionDictionary == null)
                    returnValue = _newestGlimpseSiteMaxPageViewsPerSessionDictionary?.SiteIdToMaxPageViewsPerSessions;
                else
                    returnValue = _newestGlimpseSiteMaxPageViewsPerSessionDictionary?.GetDeltas(_oldestGlimpseSiteMaxPageViewsPerSessionDictionary);
                _oldestGlimpseSiteMaxPageViewsPerSessionDictionary = _newestGlimpseSiteMaxPageViewsPerSessionDictionary;
                return returnValue;
            }
        }

        /// <summary>
        /// Does nothing when URL caching is off or the site captures all NEL errors, because such
        /// sites are matched by host instead. An unknown site ID yields null and is still cached.
        /// </summary>
        public void CacheUrl(int siteId, string url, DateTime now)
        {
            FeederGlimpseSite feederGlimpseSite = this[siteId];
            if (!_cacheUrls || (feederGlimpseSite?.DoCaptureAllNELErrors ?? false)) return;

            lock (_lockCache)
            {
                if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out HashSet<string> cachedUrls))
                    cachedUrls.Add(url);
                else _dictionarySiteToStoredUrls.Add(siteId, new HashSet<string>() { url });
                // The URL-to-site map keeps only the latest site and time for a URL. A URL cached
                // for two sites stays in both site sets.
                _dictionaryUrlToSiteAndLastSeenTime[url] = new Tuple<int, DateTime>(siteId, now);
            }
        }

        /// <summary>
        /// Sites that capture all NEL errors match on the URL's host. Any other site, including an
        /// unknown ID, matches only a URL already cached for it, and matches nothing when caching
        /// is off.
        /// </summary>
        public bool UrlMatchesSite(int siteId, string url)
        {
            var siteConfig = this[siteId];
            if (siteConfig?.DoCaptureAllNELErrors != true)
            {
                if (_cacheUrls)
                {
                    lock (_lockCache)
                    {
                        if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out HashSet<string> cachedUrls))
                            return cachedUrls.Contains(url);
                    }
                }
                return false;
            }
            // The URL must be absolute here, because the Uri constructor throws UriFormatException
            // for input it cannot parse as one.
            var urlUri = new Uri(url);
            return siteConfig.IsHostMatch(urlUri.Host);
        }
    }
}
