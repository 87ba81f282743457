using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects.InternetAddress;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Incident Lookup Job which returns the entire dictionary with Incident records, for every day
	/// </summary>
	public class FeederServiceIsDownIncidentJob : FeederGenericJob<int, FeederServiceIsDownIncident, ServiceIsDownIncident>
	{
		public const string ClassName = "FeederServiceIsDownIncidentJob";

		private const int SecondsBetweenRetries = 30;

		private const string ParameterMaxMinutesFromIncident = "FeederServiceIsDownIncidentJobMaxMinutesFromIncident";

		private const string ParameterMaxMinutesFromIncidentDescription =
			"This specifies the maximum number of minutes an incident can be from the start or end of an outage. " +
			"This is used in case our identified outage doesn't exactly align with the time of IsDown's incident.";

		private static readonly ConfigParameterIntegerLimits ParameterMaxMinutesFromIncidentLimits =
			new ConfigParameterIntegerLimits(0, 20160); // 20,160 minutes = 2 weeks

		private const string ParameterMaxDaysUnresolved = "FeederServiceIsDownIncidentJobMaxDaysUnresolved";

		private const string ParameterMaxDaysUnresolvedDescription =
			"This specifies the maximum number of days an incident can remain unresolved. After this time, it will be treated as closed.";

		private static readonly ConfigParameterIntegerLimits ParameterMaxDaysUnresolvedLimits =
			new ConfigParameterIntegerLimits(
				ServiceIsDownIncidentWriterJob.ResolveIncidentAutomaticallyAfterDaysMin,
				ServiceIsDownIncidentWriterJob.ResolveIncidentAutomaticallyAfterDaysMax);

		private static readonly string ParameterShowIncidentLookupInMonitorContentEnabled =
			"FeederServiceIsDownIncidentJobShowIncidentLookupInMonitorContentEnabled";

		private static readonly string ParameterShowIncidentLookupInMonitorContentEnabledDescription =
			"Set to true to enable showing this maintenance incident look-up dictionary " +
			"in the content of Monitor.  Warning: Use this for debugging information because " +
			"the amount of information scales proportional to the number of incidents.";

		private const bool ParameterShowIncidentLookupInMonitorContentEnabledDefault = false;

		private const string MonitorParameterInternetServiceId = "serviceId";

		private const string MonitorParameterStartDate = "startDate";

		private const string MonitorParameterEndDate = "endDate";

		private static List<MonitorParameter> ListMonitorParameters;

		public static FeederServiceIsDownIncidentJob? Instance { get; private set; }

		public static int MaxMinutesFromIncident { get; private set; }

		public static int ResolveIncidentAutomaticallyAfterDays { get; private set; }

		public static bool ShowLookupDictionaryInMonitorContent { get; private set; }

		public override SendToMachineFlags ApplicationToReceiveFeed => SendToMachineFlags.PartitionUpdaterServicesSynthetic;

		#region Members

		private DateTime _lastDictUpdate;

		/// <summary>
		/// The key is the UTC day at midnight together with the internet service id. Each list is
		/// kept in insertion order from BinarySearch.
		/// </summary>
		private Dictionary<(DateTime, short), List<FeederServiceIsDownIncident>> _internetServiceIncidentLookup =
			new Dictionary<(DateTime, short), List<FeederServiceIsDownIncident>>(); // DateTime is the day, short is the Internet Service, List<FeederServiceIsDownIncident> is the incident list
		#endregion

		#region Constructor

		public FeederServiceIsDownIncidentJob()
			: base(false)
		{
			ObjectType = AvailableObjectType.ServiceIsDownIncident;
			UseConnectionWithDictionary = true;
		}
		#endregion

		#region Public Overrides

		/// <summary>
		/// Add any extra parameters for this particular object / monitor
		/// </summary>
		/// <param name="applicationType"></param>
		/// <param name="parameters">Parameters to add to</param>
		public override void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters)
		{
			base.AddParameters(applicationType, parameters);

			parameters.Add(new IntConfigParameter(ParameterMaxMinutesFromIncident, ParameterMaxMinutesFromIncidentDescription,
				ParameterMaxMinutesFromIncidentLimits, x => MaxMinutesFromIncident = x));

			parameters.Add(new IntConfigParameter(ParameterMaxDaysUnresolved, ParameterMaxDaysUnresolvedDescription,
				ParameterMaxDaysUnresolvedLimits, x => ResolveIncidentAutomaticallyAfterDays = x));

			// Config to show lookup dictionary in the content of Monitor (turn off dumping to Monitor log).
			// Default to false as this could bog down the Monitor log because this has all the incidents by day.
			parameters.Add(new BoolConfigParameter(ParameterShowIncidentLookupInMonitorContentEnabled,
				ParameterShowIncidentLookupInMonitorContentEnabledDescription, ParameterShowIncidentLookupInMonitorContentEnabledDefault,
				x => ShowLookupDictionaryInMonitorContent = x));
		}

		protected override List<FeederServiceIsDownIncident>? GetListItemsByName(IDictionary<string, string>? parameters,
			ref string extraTitleInfo, bool searchAllIfNoNameSearch = false)
		{
			var items = base.GetListItemsByName(parameters, ref extraTitleInfo, searchAllIfNoNameSearch);
			// Sort into descending order, to show latest IDs and make IDs easier to look up.
			items?.Sort(Comparer<FeederServiceIsDownIncident>.Create((x, y) => y.IncidentId.CompareTo(x.IncidentId)));

			return items;
		}

		public override bool DoWork()
		{
			if (DependenciesNotReady())
			{
				// Polls every 30 seconds until the internet service data has loaded. The normal
				// frequency is set again once dependencies are ready.
				if (RunFrequencySec != SecondsBetweenRetries)
					RunFrequencySec = SecondsBetweenRetries;

				return true;
			}

			if (DoesRunFrequencySecMatchPrevious == false)
				RunFrequencySec = Math.Min(RunFreqSecDelta, RunFreqSecFull);

			base.DoWork();

			var utcNow = DateTime.UtcNow;

			// We only rebuild the incident lookup dictionary on this level when a day changes.  We need to do this b/c
			// the size of the lookup dictionary gets really large b/c we aren't searching just for exact matches.
			if (_lastDictUpdate.Date != utcNow.Date)
			{
				UpdateIncidentLookupDict(utcNow);
			}

			return true;
		}

		protected override void PreFinalizeDictionaryDeltaItem(FeederServiceIsDownIncident item)
		{
			base.PreFinalizeDictionaryDeltaItem(item);

			// Internet services are only resolved when this job keeps its own dictionary, which is
			// the only case where the lookup is built.
			if (UseConnection == false || UseConnectionWithDictionary)
				LookupInternetServicesUsed(item);
		}

		protected override void PreFinalizeDictionaryFull(IDictionary<int, FeederServiceIsDownIncident> dictionaryFull)
		{
			base.PreFinalizeDictionaryFull(dictionaryFull);

			if ((UseConnection == false || UseConnectionWithDictionary) &&
				dictionaryFull.SafeCount() > 0)
			{
				foreach (var incident in dictionaryFull.Values)
				{
					LookupInternetServicesUsed(incident);
				}
			}
		}

		protected override void DoPostWork(bool didWriting)
		{
			// After a pass that wrote, the lookup is not rebuilt here. It then waits for the next
			// day change or the next pass without writing.
			if (didWriting)
				return;

			UpdateIncidentLookupDict(DateTime.UtcNow);
		}

		protected override string? GetMonitorContentKeyValueRecords(MonitorFormat format)
		{
			var writer = new HtmlWriter(2048);
			writer.Append(base.GetMonitorContentKeyValueRecords(format));

			if ((UseConnection == false || UseConnectionWithDictionary) &&
			    ShowLookupDictionaryInMonitorContent)
			{
				writer.TableKeyValueRecord("Incident-Lookup", AppendMonitorContent(_internetServiceIncidentLookup));
				writer.TdEnd().TrEnd();
			}

			return writer.ToString();
		}

		public override string GetMonitorResults(IDictionary<string, string>? parameters,
			IMonitorQueryResponseContext responseContext)
		{
			// Check to see if this is specifically looking for incidents for an internet service and put
			// into the proper format.
			if ((UseConnection == false || UseConnectionWithDictionary) &&
			    parameters != null && 
			    parameters.TryGetValue(MonitorParameterInternetServiceId, out var value) && short.TryParse(value, out var internetServiceId) &&
			    parameters.TryGetValue(MonitorParameterStartDate, out value) &&
			    DateTimeUtility.TryParse(value, out var outageStart))
			{
				var outageEnd = default(DateTime);
				var hasEndDate = parameters.TryGetValue(MonitorParameterEndDate, out value) &&
				                 DateTimeUtility.TryParse(value, out outageEnd);

				if (hasEndDate == false)
					outageEnd = DateTime.UtcNow;

				var parametersString = new StringBuilder();
				parametersString.Append(':').Append(MonitorParameterInternetServiceId).Append('=').Append(internetServiceId)
					.Append(',').Append(MonitorParameterStartDate).Append('=').Append(DateTimeUtility.GetStringMinimal(outageStart));

				// Only parameters actually given are echoed in the title, so a defaulted end date
				// is not shown.
				if (hasEndDate)
					parametersString.Append(',').Append(MonitorParameterEndDate).Append('=').Append(DateTimeUtility.GetStringMinimal(outageEnd));

				var writer = new HtmlWriter();
				const MonitorFormat format = MonitorFormat.ShowReportKeyValues;

				writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorQuerySingleton.GetMonitorAnchor(this)}{parametersString}"));

				writer.Table().TableKeyValueHeader();

				var foundIncidents = FindMatchingIncidentsForOutage(DateTime.UtcNow, internetServiceId,
					outageStart, outageEnd);

				AppendMonitorContent(writer, foundIncidents);

				writer.TableEnd().BodyEndHtmlEnd();

				return writer.ToString();
			}

			return base.GetMonitorResults(parameters, responseContext);
		}

		private void AppendMonitorContent(HtmlWriter writer, List<FeederServiceIsDownIncident>? foundIncidents)
		{
			var foundCount = foundIncidents?.Count ?? 0;
			writer.Tr().Td($"Incidents (count={foundCount})");

			if (foundCount > 0)
			{
				writer.Td(string.Join(",", foundIncidents!.Select(incident => MonitorQuerySingleton
					.GetMonitorAnchor(Instance, incident.IncidentId, null)))); // Note: No additional parameters used.
			}
			else
			{
				writer.Td();
			}

			writer.TrEnd();
		}

		private string? AppendMonitorContent(Dictionary<(DateTime, short), List<FeederServiceIsDownIncident>> internetServiceIncidentLookup)
		{
			// An empty string is returned so that an empty lookup adds an empty cell and not a
			// table.
			if (internetServiceIncidentLookup.SafeCount() == 0)
				return string.Empty;

			var writer = new HtmlWriter(2048);
			writer.Table().Tr().Th("Day").Th("Internet Service").Th("Incident-Ids").TrEnd();

			foreach (var kvp in internetServiceIncidentLookup)
			{
				var internetServiceId = kvp.Key.Item2;
				var internetServiceText = DataViewDimensionHelper.GetInternetServiceIdOrFullText(internetServiceId, true)?.ToString()
				                          ?? internetServiceId.ToString();
				writer.Tr().Td(DateTimeUtility.GetStringMinimal(kvp.Key.Item1))
					.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederInternetServiceJob.Instance, kvp.Key.Item2, internetServiceText))
					.Td(string.Join(",", kvp.Value.Select(incident => MonitorQuerySingleton.GetMonitorAnchor(Instance, incident.IncidentId,
						null)))) // Note: no additional parameters used right now
					.TrEnd();
			}

			writer.TableEnd();

			return writer.ToString();
		}

		protected override string? CreateAdditionalTableRecordsForSearchOnClick()
		{
			string? additional = null;

			if (UseConnection == false || UseConnectionWithDictionary)
			{
				additional = MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters, "Incident-Match<br/>Criteria");
			}

			return additional;
		}
		#endregion

		/// <summary>
		/// Finds any known maintenance incidents that match the service described by the internet services information (outageStart, outageEnd)
		/// in the parameters.  The utcNow is used to determine if any unresolved maintenance incidents (incidents without an end date) are also matching
		/// the search criteria.  For all unresolved maintenance incidents, the incident's startDate is used and compared with the ServiceEnd (network service).
		/// </summary>
		/// <param name="utcNow">Date/time now to use, for triggering unresolved incidents</param>
		/// <param name="internetServiceId">Internet service to match</param>
		/// <param name="outageStart">Start of the service of the network (Internet) service</param>
		/// <param name="outageEnd">End of the service of the network (Internet) service</param>
		/// <returns>The list of maintenance incidents that are matching the search criteria parameters</returns>
		public List<FeederServiceIsDownIncident>? FindMatchingIncidentsForOutage(DateTime utcNow, short internetServiceId,
			DateTime outageStart, DateTime outageEnd)
		{
			// Reads the field once. A rebuild swaps in a whole new dictionary and never changes
			// the old one, so this loop sees one consistent lookup even without the lock.
			var internetServicesIncidentLookup = _internetServiceIncidentLookup; // Get a snapshot

			// Returns null, not an empty list, when the range is reversed or the lookup is empty.
			// Callers must treat null as "no matches".
			if (outageStart > outageEnd || internetServicesIncidentLookup.SafeCount() == 0) return null;

			HashSet<FeederServiceIsDownIncident>? found = null;

			// Note: All incidents are bucketed by day (0:00 to 23:59) so find all results that match.
			for (var day = outageStart.Date; day <= (outageEnd == DateTime.MinValue || outageEnd == DateTime.MaxValue ? utcNow.Date : outageEnd.Date); day = day.AddDays(1))
			{
			    var dayList = (day, internetServiceId);

				if (internetServicesIncidentLookup.TryGetValue(dayList, out var incidents))
				{
					foreach (var incident in incidents)
					{
						// Stop once we are past our search window.
						if (incident.CreatedAt.AddMinutes(-MaxMinutesFromIncident) > outageEnd)
						{
							break;
						}

						// Find interval intersection
						// (incident.CreatedAt is incident "start date")
						// Note: ResolvedAt can be unknown (no end date)
						if (IntervalsOverlap(incident.CreatedAt.AddMinutes(-MaxMinutesFromIncident),
								incident.ResolvedAt ?? DateTime.MaxValue,
								outageStart.AddMinutes(-MaxMinutesFromIncident),
								outageEnd))
						{
							// A set is used because an incident spanning several days sits in
							// every one of those day buckets and would otherwise be returned once
							// per day.
							found ??= new HashSet<FeederServiceIsDownIncident>(); // Lazy initialization
							found.Add(incident);
						}
					}
				}
			}

			return (found != null) ? found.ToList() : null;
		}

		public void UpdateIncidentLookupDict(DateTime utcNow)
		{
			// The time is recorded before the empty check, so an empty job is not rebuilt again by
			// DoWork until the date changes.
			_lastDictUpdate = utcNow;

			if (UseConnection == false || UseConnectionWithDictionary)
			{
				if (Count == 0)
					return; // Nothing to do

				var newDictionaryList = new Dictionary<(DateTime, short), List<FeederServiceIsDownIncident>>();

				// Note: We don't support adding incidents without the ability to lookup node groups -
				// the data is too noisy and this will bog down the system (also not useful)
				List<FeederServiceIsDownIncident> allIntervals;

				lock (_lockDictionary)
				{
					// The values are copied under the lock, and the slow bucketing below runs on
					// that copy without holding the lock.
					allIntervals = GetDictionaryValuesList();
				}

				// First, resolve the old unresolved incidents that are still pending. This
				// is basically a "close-out" the incident.  Note: this deserves more consideration
				// to build a longer-term solution since we may want to keep the incidents open and
				// remind staff that the incident is still pending or some other action.
				ResolveAutomaticallyOldIncidentsLeftPending(utcNow, allIntervals);

				foreach (var item in allIntervals)
				{
					// Add matching incidents to internet service lookup
					// Note: The incidents have already been filtered by the node groups in Integrations Feeder
					if (item.InternetServicesUsed.SafeCount() > 0)
					{
						foreach (var internetServiceId in item.InternetServicesUsed)
						{
							// ResolvedAt can be null if unresolved
							var startOfDay = (item.CreatedAt.AddMinutes(-MaxMinutesFromIncident)).Date;
							// An unresolved incident is listed up to tomorrow, because it has no
							// end yet. The daily rebuild extends it again each day.
							var endOfDay = item.ResolvedAt != null
								? (item.ResolvedAt.Value.AddMinutes(MaxMinutesFromIncident)).Date
								: (utcNow.Date).AddDays(1); // Go one day into the future to catch all possible days affected

							// Note: All incidents are bucketed by day (0:00 to 23:59) so put all that match
							for (DateTime currentDay = startOfDay; currentDay <= endOfDay; currentDay = currentDay.AddDays(1))
							{
								var currentDayKey = (currentDay, internetServiceId);

								if (newDictionaryList.TryGetValue(currentDayKey, out var listIncidents) == false)
								{
									newDictionaryList[currentDayKey] = listIncidents = new List<FeederServiceIsDownIncident>();
								}

								// Insert in start date order
								var foundIndex = listIncidents.BinarySearch(item);
								// A non-negative index means an equal item is already in the list,
								// so the same incident is never added twice to one bucket. This
								// happens when InternetServicesUsed would repeat a day key.
								if (foundIndex < 0)
								{
									listIncidents.Insert(~foundIndex, item);
								}
							}
						}
					}
				}

				// Needs share of data control
				lock (_lockDictionary)
				{
					// The lookup is replaced as a whole, never edited in place. Readers that took
					// the old reference keep a complete list.
					_internetServiceIncidentLookup = newDictionaryList;
				}
			}
		}

		private void ResolveAutomaticallyOldIncidentsLeftPending(DateTime utcNow, List<FeederServiceIsDownIncident> allIntervals)
		{
			if (allIntervals == null)
				return;

			foreach (var interval in allIntervals)
			{
				// TimeSpan.Days truncates. With 7 days configured, an incident opened 6 days and
				// 23 hours ago gives Days = 6 and stays open.
				if (interval.ResolvedAt == null && (utcNow - interval.CreatedAt).Days >= ResolveIncidentAutomaticallyAfterDays)
				{
					// The close time is CreatedAt plus the limit, not utcNow, so the incident gets
					// a fixed length regardless of when this check runs. This changes the incident
					// objects held in the job's dictionary, and it runs before bucketing so the
					// lookup uses the new ResolvedAt.
					interval.ResolvedAt = interval.CreatedAt.AddDays(ResolveIncidentAutomaticallyAfterDays);
					interval.IsResolved = true; // Needed so that it resolved is marked in the database
				}
			}
		}

		private void LookupInternetServicesUsed(FeederServiceIsDownIncident? item)
		{
			// Without a service name there is nothing to match, so InternetServicesUsed is left as
			// it is.
			if (item?.ServiceName == null)
				return;

			var list = InternetServiceLookupJob.LookupMatchingIsDownServices(DateTime.UtcNow, item.ServiceName, item.ComponentsAffected);

			if (list != null)
			{
				// Map each affected component to its internet services
				var newCompDictAffected = new Dictionary<string, HashSet<short>>();
				var services = new HashSet<short>();

				foreach (var (internetServiceId, componentId, component) in list)
				{
					// Add mapping of component to IS
					if (newCompDictAffected.TryGetValue(component, out var serviceHashSet) == false)
					{
						serviceHashSet = new HashSet<short>();
						newCompDictAffected[component] = serviceHashSet;
					}

					serviceHashSet.Add((short) internetServiceId);

					services.Add((short) internetServiceId);
				}

				// Both fields are set only when the lookup returns a list. On null, any earlier
				// mapping is left in place.
				item.InternetServicesUsed = services;
				item.DictionaryComponentsToInternetServicesUsed = newCompDictAffected;
			}
		}

		private bool IntervalsOverlap(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
		{
			// This is not covered by the general overlap code below
			if (start1 == start2 && end1 == end2)
				return true;

			var commonStart = start1 > start2 ? start1 : start2;
			var commonEnd = end1 < end2 ? end1 : end2;

			// The comparison is strict: a shared start and end instant is not counted as overlap.
			return commonStart < commonEnd;
		}

		#region Private Helpers
		/// <summary>
		/// Check to see if the dependecies are ready.
		/// </summary>
		/// <returns>True when dependencies are not ready</returns>
		private bool DependenciesNotReady()
		{
			// When FeederInternetServiceJob.Instance is null this evaluates to false, so the job
			// does not wait in that case.
			return FeederInternetServiceJob.Instance?.HasDataLoaded == false;
		}
		#endregion
	}
}
