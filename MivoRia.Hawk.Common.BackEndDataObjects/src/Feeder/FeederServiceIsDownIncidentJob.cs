/*
 * Indexes service-down incidents so that an outage seen for one internet service over a time range
 * can be matched to them. As incidents load, each is tagged with the internet service ids its
 * service name and affected components map to. UpdateIncidentLookupDict snapshots the loaded
 * incidents, closes long-unresolved ones, and builds a new map from (UTC day, internet service id)
 * to a sorted incident list, which it swaps in under the dictionary lock.
 * FindMatchingIncidentsForOutage scans that map day by day with an overlap test widened by a
 * minute margin. Work is deferred while the internet service job reports its data unloaded.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederMachineJob;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederServiceIsDownIncidentJob : FeederGenericJob<int, FeederServiceIsDownIncident, ServiceIsDownIncident>
    {
        public const string ClassName = nameof(FeederServiceIsDownIncidentJob);

        public static FeederServiceIsDownIncidentJob Instance { get; private set; }

        public override SendToMachineFlags ApplicationToReceiveFeed => SendToMachineFlags.PartitionUpdaterServicesSynthetic;

        /// <summary>
        /// Run frequency in seconds used while dependencies aren't ready; DoWork switches to it and
        /// later restores the normal frequency.
        /// </summary>
        private const int SecondsBetweenRetries = 30;

        private const string ParameterMaxMinutesFromIncident = "FeederServiceIsDownIncidentJobMaxMinutesFromIncident";
        private const string ParameterMaxMinutesFromIncidentDescription = "This specifies the maximum number of minutes an incident can be from the start or end of an outage. This is used in case our identified outage doesn't exactly align with the time of IsDown's incident.";
        private const string ParameterMaxDaysUnresolved = "FeederServiceIsDownIncidentJobMaxDaysUnresolved";
        private const string ParameterMaxDaysUnresolvedDescription = "This specifies the maximum number of days an incident can remain unresolved. After this time, it will be treated as closed.";

        private const bool ParameterShowIncidentLookupInMonitorContentEnabledDefault = false;

        /// <summary>
        /// Margin in minutes, from 0 to 1440 (one day), default 0; with 0 an incident's own time
        /// span must overlap the outage to match.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxMinutesFromIncidentLimits = new ConfigParameterIntegerLimits(minInt: 0, maxInt: 1440, defaultInt: 0);
        /// <summary>
        /// Unresolved incidents at least this many whole days old (1 to 90, default 7) are closed
        /// when the lookup is rebuilt.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysUnresolvedLimits = new ConfigParameterIntegerLimits(minInt: 1, maxInt: 90, defaultInt: 7);

        private static readonly string ParameterShowIncidentLookupInMonitorContentEnabled = "ShowIncidentLookupDictInMonitorContentEnabled";
        private static readonly string ParameterShowIncidentLookupInMonitorContentEnabledDescription = "If true, the content of the incident lookup dictionary will be shown in monitor content.";

        const string MonitorParameterInternetServiceId = "serviceId";
        const string MonitorParameterStartDate = "startDate";
        const string MonitorParameterEndDate = "endDate";

        /// <summary>
        /// Optional search fields for the incident-match query; GetMonitorResults takes that path
        /// only when serviceId and startDate both parse.
        /// </summary>
        private static List<MonitorParameter> ListMonitorParameters = new List<MonitorParameter>() {
            new MonitorParameter(MonitorParameterInternetServiceId, "Internet-Service-Id", MonitorParameter.DataType.Int) { IsRequired = false },
            new MonitorParameter(MonitorParameterStartDate, "Start-Date", MonitorParameter.DataType.DateTime) { IsRequired = false },
            new MonitorParameter(MonitorParameterEndDate, "End-Date", MonitorParameter.DataType.DateTime) { IsRequired = false },
        };
        /// <summary>
        /// Static, so the configuration callback sets one value shared by every instance of this
        /// job.
        /// </summary>
        static public int MaxMinutesFromIncident { get; private set; } = ParameterMaxMinutesFromIncidentLimits.DefaultInt;

        static public int ResolveIncidentAutomaticallyAfterDays { get; private set; } = ParameterMaxDaysUnresolvedLimits.DefaultInt;

        static public bool ShowLookupDictionaryInMonitorContent { get; private set; } = ParameterShowIncidentLookupInMonitorContentEnabledDefault;

        /// <summary>
        /// Key is (UTC day, internet service id); each list is kept in BinarySearch order with no
        /// duplicates. Each rebuild replaces the whole map rather than editing it.
        /// </summary>
        Dictionary<ValueTuple<DateTime, short>, List<FeederServiceIsDownIncident>> _internetServiceIncidentLookup = new Dictionary<ValueTuple<DateTime, short>, List<FeederServiceIsDownIncident>>();
        /// <summary>
        /// Time of the last rebuild attempt; it starts at DateTime.MinValue, so the first DoWork
        /// that passes the dependency check rebuilds.
        /// </summary>
        DateTime _lastDictUpdate;

        public FeederServiceIsDownIncidentJob() : base(false) {
            ObjectType = AvailableObjectType.ServiceIsDownIncident;
            // While this stays set, every (UseConnection == false) || UseConnectionWithDictionary
            // check below is true, so the lookup and tagging paths run.
            UseConnectionWithDictionary = true;
        }

        /// <summary>
        /// Each callback writes a static property. A new margin is used at once by
        /// FindMatchingIncidentsForOutage, but the day keys built with the old margin remain until
        /// the next rebuild.
        /// </summary>
        public override void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters) {
            base.AddParameters(applicationType, parameters);

            parameters.Add(new IntConfigParameter(ParameterMaxMinutesFromIncident, ParameterMaxMinutesFromIncidentDescription,
                ParameterMaxMinutesFromIncidentLimits,
            x => {
                MaxMinutesFromIncident = x;
            }));
            parameters.Add(new IntConfigParameter(ParameterMaxDaysUnresolved, ParameterMaxDaysUnresolvedDescription,
                ParameterMaxDaysUnresolvedLimits,
            x => {
                ResolveIncidentAutomaticallyAfterDays = x;
            }));
            parameters.Add(new BoolConfigParameter(ParameterShowIncidentLookupInMonitorContentEnabled, ParameterShowIncidentLookupInMonitorContentEnabledDescription, ParameterShowIncidentLookupInMonitorContentEnabledDefault,
            x => {
                ShowLookupDictionaryInMonitorContent = x;
            }));
        }

        protected override List<FeederServiceIsDownIncident> GetListItemsByName(
            IDictionary<string, string> parameters, ref string extraTitleInfo,
            bool searchAllIfNoNameSearch = false) {
            var list = base.GetListItemsByName(parameters, ref extraTitleInfo, searchAllIfNoNameSearch);
            // Orders results by IncidentId, highest first; a null list from the base is passed
            // through.
            list?.Sort(Comparer<FeederServiceIsDownIncident>.Create((x, y) => y.IncidentId.CompareTo(x.IncidentId)));
            return list;
        }

        public override bool DoWork() {
            // When the internet service job's data isn't loaded, polls every 30 seconds and skips
            // base work. A null Instance makes the check false, so work goes ahead.
            if (DependenciesNotReady()) {
                // Adjust run frequency if needed
                if (RunFrequencySec != SecondsBetweenRetries) {
                    RunFrequencySec = SecondsBetweenRetries;
                }
                return true;
            }

            // Once dependencies are ready again, goes back to the smaller of the delta and full
            // run frequencies.
            if (false == DoesRunFrequencySecMatchPrevious) {
                // Restore to the 'normal run frequency seconds'
                RunFrequencySec = Math.Min(RunFreqSecDelta, RunFreqSecFull);
            }

            base.DoWork();

            var utcNow = DateTime.UtcNow;
            // Comparing dates rebuilds here once per UTC day. This extends unresolved incidents'
            // day range to the new tomorrow and applies the auto-resolve age, even with no new
            // data.
            if (_lastDictUpdate.Date != utcNow.Date) {
                UpdateIncidentLookupDict(utcNow);
            }
            return true;
        }

        /// <summary>
        /// Tags each changed incident with internet service ids before it is finalized so the next
        /// rebuild can index it; incidents with no ids stay out of the lookup.
        /// </summary>
        protected override void PreFinalizeDictionaryDeltaItem(FeederServiceIsDownIncident item) {
            base.PreFinalizeDictionaryDeltaItem(item);

            if ((UseConnection == false) || UseConnectionWithDictionary) {
                LookupInternetServicesUsed(item);
            }
        }

        /// <summary>
        /// Applies the same tagging to every incident of a full load.
        /// </summary>
        protected override void PreFinalizeDictionaryFull(IDictionary<int, FeederServiceIsDownIncident> dictionaryFull) {
            base.PreFinalizeDictionaryFull(dictionaryFull);

            if ((UseConnection == false) || UseConnectionWithDictionary) {
                if (ObjectUtility.SafeCount(dictionaryFull) > 0) {
                    foreach (var item in dictionaryFull.Values) {
                        LookupInternetServicesUsed(item);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds after a run only when didWriting is false; otherwise the map waits for the
        /// daily rebuild in DoWork or a later run.
        /// </summary>
        protected override void DoPostWork(bool didWriting) {
            if (didWriting) {
                return;
            }

            var utcNow = DateTime.UtcNow;
            UpdateIncidentLookupDict(utcNow);
        }

        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format) {
            var writer = new HtmlWriter(2048);

            writer.Append(base.GetMonitorContentKeyValueRecords(format));
            if ((UseConnection == false) || UseConnectionWithDictionary) {
                // Off by default; the table has one row per (day, service) key.
                if (ShowLookupDictionaryInMonitorContent) {
                    writer.TableKeyValueRecord("Incident-Lookup", AppendMonitorContent(_internetServiceIncidentLookup));
                    writer.TdEnd().TrEnd();
                }
            }

            return writer.ToString();
        }

        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
            if ((UseConnection == false) || UseConnectionWithDictionary) {
                // Answers the match query only when serviceId parses as a short and startDate
                // parses. endDate is optional and defaults to now; anything else falls through to
                // the base query.
                if (parameters?.TryGetValue(MonitorParameterInternetServiceId, out string serviceIdString) == true
                        && short.TryParse(serviceIdString, out var serviceId)
                        && parameters.TryGetValue(MonitorParameterStartDate, out var startDateString) && DateTimeUtility.TryParse(startDateString, out var startDate)) {
                    DateTime endDate = default;
                    var hasEndDate = parameters.TryGetValue(MonitorParameterEndDate, out var endDateString) && DateTimeUtility.TryParse(endDateString, out endDate);
                    if (!hasEndDate) {
                        endDate = DateTime.UtcNow;
                    }

                    var parametersMatcehdMsg = new StringBuilder();
                    parametersMatcehdMsg.Append(":").Append(MonitorParameterInternetServiceId).Append("=").Append(serviceId).Append(",").Append(MonitorParameterStartDate).Append("=").Append(DateTimeUtility.GetStringMinimal(startDate));
                    if (hasEndDate) {
                        parametersMatcehdMsg.Append(",").Append(MonitorParameterEndDate).Append("=").Append(DateTimeUtility.GetStringMinimal(endDate));
                    }

                    var writer = new HtmlWriter();
                    var format = MonitorFormat.Click;
                    writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorQuerySingleton.GetMonitorAnchor(this)}{parametersMatcehdMsg}"));
                    writer.Table().TableKeyValueHeader();

                    // A null result (empty lookup, no match, or start after end) is shown as count
                    // 0.
                    var foundIncidents = FindMatchingIncidentsForOutage(DateTime.UtcNow, serviceId, startDate, endDate);
                    AppendMonitorContent(writer, foundIncidents);

                    writer.TableEnd().BodyEndHtmlEnd();

                    return writer.ToString();
                }
            }

            return base.GetMonitorResults(parameters, responseContext);
        }

        /// <summary>
        /// Writes one row with the match count and a monitor link for each incident id; a null or
        /// empty list gets an empty cell.
        /// </summary>
        private void AppendMonitorContent(HtmlWriter writer, List<FeederServiceIsDownIncident> foundIncidents) {
            var count = foundIncidents?.Count ?? 0;
            writer.Tr().Td($"Incidents (count={count})");
            if (count > 0) {
                writer.Td(string.Join(",", foundIncidents.Select(incident => MonitorQuerySingleton.GetMonitorAnchor(Instance, incident.IncidentId, null))));
            }
            else {
                writer.Td();
            }
            writer.TrEnd();
        }

        /// <summary>
        /// Renders the whole lookup as an HTML table of day, linked internet service and linked
        /// incident ids; a null or empty map gives an empty string.
        /// </summary>
        private string AppendMonitorContent(Dictionary<ValueTuple<DateTime, short>, List<FeederServiceIsDownIncident>> internetServiceIncidentLookup) {
            if (ObjectUtility.SafeCount(internetServiceIncidentLookup) == 0) {
                return string.Empty;
            }

            var writer = new HtmlWriter(2048);
            writer.Table().Tr().Th("Day").Th("Internet Service").Th("Incident-Ids").TrEnd();
            foreach (var entryInLookup in internetServiceIncidentLookup) {
                var internetServiceId = entryInLookup.Key.Item2;
                // Falls back to the numeric id when no full text is found.
                var fullText = DataViewDimensionHelper.GetInternetServiceIdOrFullText(internetServiceId, true)?.ToString() ?? internetServiceId.ToString();
                writer.Tr()
                    .Td(DateTimeUtility.GetStringMinimal(entryInLookup.Key.Item1))
                    .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederInternetServiceJob.Instance, entryInLookup.Key.Item2, fullText))
                    .Td(string.Join(",", entryInLookup.Value.Select(incident => MonitorQuerySingleton.GetMonitorAnchor(Instance, incident.IncidentId, null))))
                .TrEnd();
            }
            writer.TableEnd();
            return writer.ToString();
        }

        protected override string CreateAdditionalTableRecordsForSearchOnClick() {
            string result = null;
            if ((UseConnection == false) || UseConnectionWithDictionary) {
                result = MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters, "Incident-Match<br/>Criteria", false);
            }
            return result;
        }

        /// <summary>
        /// Returns each incident indexed under this service, on any day from outageStart's day
        /// through outageEnd's day, whose widened span overlaps the outage, or null if there is
        /// none. Example with margin 10: incident 10:00–11:00 and outage 11:05–12:00 give spans
        /// 09:50–11:00 and 10:55–12:00, which overlap, so it matches. With margin 0 it doesn't
        /// match.
        /// </summary>
        public List<FeederServiceIsDownIncident> FindMatchingIncidentsForOutage(DateTime utcNow, short internetServiceId, DateTime outageStart, DateTime outageEnd) {
            // Reads the field once, so a rebuild that swaps the map mid-scan can't mix old and new
            // lists.
            var lookup = _internetServiceIncidentLookup;
            // A reversed range or an empty lookup returns null, not an empty list.
            if (outageStart > outageEnd || ObjectUtility.SafeCount(lookup) == 0) {
                return null;
            }

            HashSet<FeederServiceIsDownIncident> hashSet = null;
            var day = outageStart.Date;
            // MinValue or MaxValue as the end means open-ended, so days are scanned up to today.
            var endDay = (outageEnd != DateTime.MinValue && outageEnd != DateTime.MaxValue) ? outageEnd.Date : utcNow.Date;
            for (; day <= endDay; day = day.AddDays(1)) {
                var key = new ValueTuple<DateTime, short>(day, internetServiceId);
                if (lookup.TryGetValue(key, out var incidentList)) {
                    foreach (var incident in incidentList) {
                        // Stops this day's list at the first incident whose widened start is after
                        // the outage end; entries after it in the list aren't checked.
                        if (incident.CreatedAt.AddMinutes(-MaxMinutesFromIncident) > outageEnd) {    // quick end of loop optimization
                            break;
                        }
                        // The incident span runs from CreatedAt minus the margin to ResolvedAt, or
                        // is open-ended if unresolved; only the outage's start is widened.
                        if (IntervalsOverlap(
                            incident.CreatedAt.AddMinutes(-MaxMinutesFromIncident),
                            incident.ResolvedAt.HasValue ? incident.ResolvedAt.Value : DateTime.MaxValue,
                                outageStart.AddMinutes(-MaxMinutesFromIncident), outageEnd)) {
                            // A set drops repeats, since one incident is listed under every day it
                            // spans and can be found on several scanned days.
                            hashSet = hashSet ?? new HashSet<FeederServiceIsDownIncident>();
                            hashSet.Add(incident);
                        }
                    }
                }
            }

            return hashSet?.ToList();
        }

        /// <summary>
        /// Sets the timestamp first, so even an early return counts as today's rebuild for DoWork.
        /// With no incidents loaded, the previous map is kept.
        /// </summary>
        public void UpdateIncidentLookupDict(DateTime utcNow) {
            _lastDictUpdate = utcNow;

            if ((UseConnection == false) || UseConnectionWithDictionary) {
                if (0 == Count) {
                    return;
                }

                var newLookup = new Dictionary<ValueTuple<DateTime, short>, List<FeederServiceIsDownIncident>>();

                // locking Dictionary part
                List<FeederServiceIsDownIncident> listIncident;
                lock (_lockDictionary) {
                    // Copies the values under the lock, then builds the new map outside it so the
                    // lock is held only briefly.
                    listIncident = GetDictionaryValuesList(); ;
                }

                // Runs before indexing, so an auto-set ResolvedAt bounds the day range below.
                ResolveAutomaticallyOldIncidentsLeftPending(utcNow, listIncident);

                foreach (var item in listIncident) {
                    if (ObjectUtility.SafeCount(item.InternetServicesUsed) > 0) {
                        foreach (var internetServiceId in item.InternetServicesUsed) {
                            // An incident is indexed from the day of CreatedAt minus the margin to
                            // the day of ResolvedAt plus the margin; unresolved ones run to
                            // tomorrow. Example with margin 30: created 00:10 and resolved 23:50
                            // on one day covers the previous day through the next, three keys.
                            var dayStart = item.CreatedAt.AddMinutes(-MaxMinutesFromIncident).Date;
                            var dayEnd = item.ResolvedAt.HasValue ? item.ResolvedAt.Value.AddMinutes(MaxMinutesFromIncident).Date : utcNow.Date.AddDays(1);
                            for (var date = dayStart; date <= dayEnd; date = date.AddDays(1)) {
                                var key = new ValueTuple<DateTime, short>(date, internetServiceId);
                                if (!newLookup.TryGetValue(key, out var list)) {
                                    newLookup[key] = list = new List<FeederServiceIsDownIncident>();
                                }

                                // Inserting at the complement of a negative BinarySearch result
                                // keeps each list sorted by the incident's default comparison; a
                                // found index skips the duplicate.
                                var index = list.BinarySearch(item);
                                if (index < 0) {
                                    list.Insert(~index, item);
                                }
                            }
                        }
                    }
                }

                lock (_lockDictionary) {
                    // Publishes the new map by swapping the reference.
                    _internetServiceIncidentLookup = newLookup;
                }
            }
        }

        /// <summary>
        /// Closes incidents still unresolved after ResolveIncidentAutomaticallyAfterDays whole days
        /// by setting ResolvedAt to CreatedAt plus that many days. With the default 7, one open 6
        /// days 23 hours is left alone (Days is 6), while one open 8 days gets a ResolvedAt 7 days
        /// after creation.
        /// </summary>
        private void ResolveAutomaticallyOldIncidentsLeftPending(DateTime utcNow, List<FeederServiceIsDownIncident> allIntervals) {
            if (allIntervals == null) {
                return;
            }

            // Mark old incidents that were left unresolved as resolved.
            //    Arguably, this can go into 'DataObjectsEF' as the job of the Feeder, but for now we'll do it here instead.
            foreach (var item in allIntervals) {
                if (item.ResolvedAt.HasValue || (utcNow - item.CreatedAt).Days < ResolveIncidentAutomaticallyAfterDays) {
                    // we have a resolved or a recent incident that we don't want to modify
                    continue;
                }

                item.ResolvedAt = item.CreatedAt.AddDays(ResolveIncidentAutomaticallyAfterDays);
                item.IsResolved = true;
            }
        }

        /// <summary>
        /// Asks InternetServiceLookupJob for matches on the service name and affected components;
        /// each match gives an id (Item1, narrowed to short) and a component (Item3). Stores the
        /// union of ids and a per-component id set. With no service name or a null match result,
        /// the item keeps whatever it had.
        /// </summary>
        private void LookupInternetServicesUsed(FeederServiceIsDownIncident item) {
            if (item?.ServiceName == null) {
                return;
            }

            var internetServiceIdMatches = InternetServiceLookupJob.LookupMatchingIsDownServices(DateTime.UtcNow, item.ServiceName, item.ComponentsAffected);
            if (internetServiceIdMatches != null) {
                var dictComponentsToInternetServicesUsed = new Dictionary<string, HashSet<short>>();
                var hashSet = new HashSet<short>();
                foreach (var match in internetServiceIdMatches) {
                    var internetServiceId = (short)match.Item1;
                    var component = match.Item3;

                    if (!dictComponentsToInternetServicesUsed.TryGetValue(component, out var hashSetInternetServices)) {
                        hashSetInternetServices = new HashSet<short>();
                        dictComponentsToInternetServicesUsed[component] = hashSetInternetServices;
                    }
                    hashSetInternetServices.Add(internetServiceId);

                    hashSet.Add(internetServiceId);
                }
                item.InternetServicesUsed = hashSet;
                item.DictionaryComponentsToInternetServicesUsed = dictComponentsToInternetServicesUsed;
            }
        }

        /// <summary>
        /// Uses a strict comparison, so spans that only touch don't overlap: 10:00–11:00 and
        /// 11:00–12:00 give maxStart 11:00, not below minEnd 11:00, so false. Identical spans are
        /// accepted by the first check, even at zero length.
        /// </summary>
        bool IntervalsOverlap(DateTime start1, DateTime end1, DateTime start2, DateTime end2) {
            // Quick fail
            if (start1 == start2 && end1 == end2) {
                return true;
            }
            // Check for overlap
            DateTime maxStart = (start1 > start2) ? start1 : start2;
            DateTime minEnd = (end1 < end2) ? end1 : end2;

            return maxStart < minEnd;
        }

        bool DependenciesNotReady() {
            return FeederInternetServiceJob.Instance?.HasDataLoaded == false;
        }
    }
}
