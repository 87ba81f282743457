/*
 * Reads legacy WPT instant-test rows in full feeds only, and limits the rows of inactive clients
 * to a configurable age. On synthetic capture servers, the loaded rows become a waterfall-id to
 * client-id map, and then the base dictionary is emptied. After that, lookups go through
 * GetInstantTestLegacyClientId rather than through feeder items. The inactive-client set comes
 * from the inactive-deleted feeder, and when that feeder has not loaded or the set is empty, no
 * rows are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// For feeding <see cref="FeederWptInstantTestLegacy"/> instances.
	/// </summary>
	public class FeederWptInstantTestLegacyJob : FeederGenericJob<long, FeederWptInstantTestLegacy, WptInstantTestLegacy>
	{
		#region Constants & Statics

		public const string ClassName = nameof(FeederWptInstantTestLegacyJob);

		#endregion
		#region Alpha_Properties

		public static FeederWptInstantTestLegacyJob Instance { get; private set; }

		#endregion
		#region CPFeeder_Properties_ApplicationToReceiveFeed

		public Dictionary<string, int> DictionaryLegacyTestWaterfallIdToClientId { get; private set; }

		public AvailableApplicationType ApplicationType { get; private set; }

		public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed { get { return (FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic); } }

		#endregion
		#region Alpha_Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public FeederWptInstantTestLegacyJob()
			: base(false)
		{
			ObjectType = AvailableObjectType.WptInstantTestLegacy;
			// With delta and deleted feeds turned off, the data changes only through full reads.
			AllowDeltaItemFeeds = false;
			AllowDeletedItemFeeds = false;
		}

		#endregion
		#region Legacy_Constants_ConfigParameters

		private static readonly string ParameterMaxAgeReadInactiveClientsDays = "WptInstantTestLegacyMaxAgeReadInactiveClientsDays";
		private const string ParameterMaxAgeReadInactiveClientsDaysDescription = "Specifies the max age (in days) any WPT instant-test legacy data for inactive clients can be read by this feeder from the SQL database.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeReadInactiveClientsDaysLimits = new ConfigParameterIntegerLimits(403, 31, int.MaxValue);

		#endregion
		#region Legacy_Properties_ConfigParameters

		/// <summary>
		/// Because this is static, every instance shares the configured value; it starts at the
		/// limits' default and is replaced by the setter registered in AddParameters.
		/// </summary>
		public static int MaxAgeDaysInactiveClients { get; private set; } = ParameterMaxAgeReadInactiveClientsDaysLimits.DefaultInt;

		#endregion
		#region CPFeeder_Methods_AddParameters

		public override void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters)
		{
			base.AddParameters(applicationType, parameters);
			// Stored so that DoPostWork can tell whether this process is a synthetic capture
			// server.
			ApplicationType = applicationType;
			parameters.Add(new IntConfigParameter(ParameterMaxAgeReadInactiveClientsDays, ParameterMaxAgeReadInactiveClientsDaysDescription, ParameterMaxAgeReadInactiveClientsDaysLimits, (x => MaxAgeDaysInactiveClients = x)));
		}

		#endregion
		#region IJob_Methods_ReadFromDB

		public override IQueryable<WptInstantTestLegacy> GetFullFeederQuery(IHawkDataContext dataContext)
		{
			IQueryable<WptInstantTestLegacy> query = dataContext.WptInstantTestLegacy;
			// Reading the static once keeps the whole query on one value, even if the
			// configuration changes while the query is built.
			var maxAgeDaysInactiveClients = MaxAgeDaysInactiveClients;
			// Example: with the default of 403, only inactive clients' rows created within the
			// last 403 days are read.
			var minAgeDateInactiveClients = DateTime.UtcNow.AddDays(-maxAgeDaysInactiveClients);
			var instanceDeleted = FeederInactiveDeletedDataJob.Instance;
			if (instanceDeleted?.HasDataLoaded == true)
			{
				var setInactiveClientIds = instanceDeleted.GetInactiveClientSet();
				if (0 < (setInactiveClientIds?.Count ?? 0))
				{
					// Rows for active clients are all read; rows for inactive clients are limited by age.
					query = query.Where(x => !setInactiveClientIds.Contains(x.ClientId) || x.CreateDate >= minAgeDateInactiveClients);
					return (query);
				}
			}

			// Without a loaded, non-empty inactive-client set, the full feed yields an empty
			// query.
			return (Enumerable.Empty<WptInstantTestLegacy>().AsQueryable());
		}

		#endregion
		#region ReadFromDB_Methods

		protected override void DoPostWork(bool didWriting)
		{
			// Other applications, and passes that did write, leave the loaded items as they are.
			if (didWriting || ApplicationType != AvailableApplicationType.CaptureServerSynthetic)
				return;

			lock (_lockDictionary)
			{
				if (0 < CountDictionary)
				{
					UpdateLegacyTestDictionary(_dictionary.Values);
					// Clearing after copying leaves the waterfall map as the only place this data
					// is kept.
					_dictionary.Clear();
				}
			}
		}

		protected override DateTime GetChangeDate(FeederWptInstantTestLegacy value)
		{
			return (value.CreateDate);
		}

		#endregion
		#region FeederWptInstantTestLegacyJob_Methods_Utility

		public int GetInstantTestLegacyClientId(string waterfallId)
		{
			var ret = 0;
			if (waterfallId == null)
			{
				return (ret);
			}
			// A local copy keeps the lookup on one map, even if the property is replaced between
			// the null check and TryGetValue.
			var dictionary = DictionaryLegacyTestWaterfallIdToClientId;
			// Returns 0 when the map is null or the id is absent; for example, if "abc" maps to 42
			// the result is 42, and an unknown id gives 0.
			dictionary?.TryGetValue(waterfallId, out ret);
			return (ret);
		}

		private void UpdateLegacyTestDictionary(Dictionary<long, FeederWptInstantTestLegacy>.ValueCollection values)
		{
			if (values?.Count > 0)
			{
				var currentDictionary = new Dictionary<string, int>();
				foreach (var val in values)
				{
					// Rows without a WaterfallId or with a ClientId of 0 or less are skipped; when
					// a WaterfallId repeats, the last row enumerated wins.
					if (!string.IsNullOrEmpty(val.WaterfallId) && val.ClientId > 0)
					{
						currentDictionary[val.WaterfallId] = val.ClientId;
					}
				}
				// The new map replaces the old one whole instead of being merged into it.
				DictionaryLegacyTestWaterfallIdToClientId = currentDictionary;
			}
			else
			{
				DictionaryLegacyTestWaterfallIdToClientId = null;
			}
		}

		#endregion
	}
}
