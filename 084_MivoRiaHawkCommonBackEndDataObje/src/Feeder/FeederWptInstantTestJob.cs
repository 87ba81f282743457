/*
 * Feeds FeederWptInstantTest entries keyed by long Id from the WptInstantTest table, and on the
 * capture server also keeps a WaterfallId-to-Id index for lookups. A full load reads tests created
 * within MaxAgeSec, and reads older tests back to MaxAgeDaysInactiveClients only for divisions
 * reported inactive by FeederInactiveDeletedDataJob. A delta load reads a creation-date window.
 * After a load, DoPostWork copies the cached values under the base lock and rebuilds the index
 * outside it. FeederWptInstantTestLegacy is a separate, client-keyed record that also carries the
 * raw status byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public class FeederWptInstantTestJob : FeederGenericJob<long, FeederWptInstantTest, WptInstantTest>
	{
		public const string ClassName = "FeederWptInstantTestJob";
		private static readonly string ParameterMaxAgeSec = "WptInstantTestMaxAgeSec";
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(14 * TimeUtility.SecondsInADay, 3 * TimeUtility.SecondsInADay, 365 * TimeUtility.SecondsInADay);
		private const string ParameterMaxAgeSecDescription = "Specifies the max age (in seconds) any WPT instant-test data can be read by this feeder from the SQL database.";
		/// <summary>
		/// Stays at the limits' default until the config parameter registered in AddParameters
		/// calls its setter.
		/// </summary>
		public static int MaxAgeSec { get; private set; } = ParameterMaxAgeSecLimits.DefaultInt;

		private static readonly string ParameterMaxAgeReadInactiveClientsDays = "WptMaxAgeReadInactiveClientsDays";
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeReadInactiveClientsDaysLimits = new ConfigParameterIntegerLimits(403, 31, int.MaxValue);
		private const string ParameterMaxAgeReadInactiveClientsDaysDescription = "Specifies the max age (in days) any WPT instant-test data for inactive clients can be read by this feeder from the SQL database.";
		public static int MaxAgeDaysInactiveClients { get; private set; } = ParameterMaxAgeReadInactiveClientsDaysLimits.DefaultInt;

		/// <summary>
		/// Replaced as a whole rather than edited in place, so readers see either the old map or
		/// the new one; it is null on a non-capture application or an empty cache.
		/// </summary>
		public Dictionary<string, long> DictionaryWaterfallIdToInstantId { get; private set; }

		public AvailableApplicationType ApplicationType { get; private set; }
		public static FeederWptInstantTestJob Instance { get; private set; }

		public override SendToMachineFlags ApplicationToReceiveFeed => SendToMachineFlags.CaptureServersSynthetic | SendToMachineFlags.PartitionUpdaterServicesSynthetic;

		public FeederWptInstantTestJob() : base(false)
		{
			ObjectType = AvailableObjectType.WptInstantTest;
		}

		public override void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters)
		{
			base.AddParameters(applicationType, parameters);
			// DoPostWork reads the application type stored here, so this must run before the first
			// load.
			ApplicationType = applicationType;

			parameters.Add(new IntConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits, x => MaxAgeSec = x));
			parameters.Add(new IntConfigParameter(ParameterMaxAgeReadInactiveClientsDays, ParameterMaxAgeReadInactiveClientsDaysDescription, ParameterMaxAgeReadInactiveClientsDaysLimits, x => MaxAgeDaysInactiveClients = x));
		}

		public override IQueryable<WptInstantTest> GetFullFeederQuery(IHawkDataContext dataContext)
		{
			DateTime dateNow = DateTime.UtcNow;

			// active
			var minAgeDate = dateNow.AddSeconds(-MaxAgeSec);

			// inactive
			var minAgeDateInactiveClients = dateNow.AddDays(-MaxAgeDaysInactiveClients);

			IQueryable<WptInstantTest> query = dataContext.WptInstantTest;
			var feederInactiveDeletedDataJob = FeederInactiveDeletedDataJob.Instance;
			// The wider window for inactive divisions applies only once the inactive-data feeder
			// has loaded; otherwise only the active window is used.
			if (feederInactiveDeletedDataJob?.HasDataLoaded ?? false)
			{
				var listInactiveDivisionTuple = feederInactiveDeletedDataJob.GetInactiveDivisionToClientTuple();
				// Starts with every division in the tuple list and then appends the divisions
				// whose client is in the inactive-client set. Contains does not care about
				// repeated ids.
				var listInactiveDivisionIds = listInactiveDivisionTuple?.Select(x => x.divId).ToList() ?? new List<int>();
				var setInactiveClientIds = feederInactiveDeletedDataJob.GetInactiveClientSet();
				if (setInactiveClientIds?.Count > 0)
				{
					listInactiveDivisionIds.AddRange(listInactiveDivisionTuple.Where(x => setInactiveClientIds.Contains(x.clientId)).Select(x => x.divId).ToList());
				}
				if (listInactiveDivisionIds.Count > 0)
				{
					// For example, with 14 days and 403 days, a test created 100 days ago is
					// returned only when its DivisionId is in the list, while one created 5 days
					// ago is always returned.
					return query.Where(c =>
										(c.CreateDate >= minAgeDate) ||
										(
											(c.CreateDate >= minAgeDateInactiveClients) &&
											listInactiveDivisionIds.Contains(c.DivisionId)
										)
								);
				}
			}

			query = query.Where(c => c.CreateDate >= minAgeDate);
			return query;
		}

		public override IQueryable<WptInstantTest> GetDeltaFeederQuery(IHawkDataContext dataContext, DateTime maxChangeDatePrevUtcPlusBuffer, DateTime utcQueryEnd)
		{
			// The window is half-open: a row dated exactly utcQueryEnd is left for the next delta,
			// which prevents reading it twice.
			var query = dataContext.WptInstantTest
								   .Where(c => (c.CreateDate >= maxChangeDatePrevUtcPlusBuffer) && (c.CreateDate < utcQueryEnd));
			return query;
		}

		protected override void DoPostWork(bool didWriting)
		{
			if (didWriting)
			{
				// Only do after commit complete
				return;
			}

			// Other applications never build the index, so GetInstantTest returns null for them.
			if (ApplicationType != AvailableApplicationType.CaptureServer)
			{
				// Indexing is only needed on the capture server
				return;
			}

			List<FeederWptInstantTest> listAll = null;
			// The snapshot is taken under the feeder's lock so that it does not race with writes,
			// and the dictionary is built afterwards to keep the lock short.
			lock (_lockDictionary)
			{
				// copy the list so we can do the work outside the lock
				if (CountDictionary > 0)
				{
					listAll = _dictionary.Values.ToList();
				}
			}
			UpdateDictionary(listAll);
		}

		/// <summary>
		/// Uses the creation date as the change date, which matches the CreateDate filters in both
		/// queries.
		/// </summary>
		protected override DateTime GetChangeDate(FeederWptInstantTest value) => value.CreateDate;

		public FeederWptInstantTest GetInstantTest(string waterfallId)
		{
			FeederWptInstantTest retval = null;
			if (waterfallId == null)
			{
				return retval;
			}

			long id = 0;
			// If the index is missing or has no entry, the method returns null; base[id] can also
			// yield nothing if the entry was removed after indexing.
			if (DictionaryWaterfallIdToInstantId?.TryGetValue(waterfallId, out id) ?? false)
			{
				retval = base[id];
			}

			return retval;
		}

		private void UpdateDictionary(List<FeederWptInstantTest> listAll)
		{
			if (listAll?.Count > 0)
			{
				Dictionary<string, long> localDictionaryWaterfallIdToInstantId = new Dictionary<string, long>();

				foreach (var value in listAll)
				{
					if (!String.IsNullOrEmpty(value.WaterfallId))
					{
						// Entries with a null or empty WaterfallId are skipped, and for a repeated
						// WaterfallId the last entry in list order wins.
						localDictionaryWaterfallIdToInstantId[value.WaterfallId] = value.Id;
					}
				}

				DictionaryWaterfallIdToInstantId = localDictionaryWaterfallIdToInstantId;
			}
			else
			{
				DictionaryWaterfallIdToInstantId = null;
			}
		}
	}

	[DataContract]
	[CPDataContract(AllowByteKeySerialization = false, AllowProtoBufSerialization = true, ProtoContractContext = "Internal")]
	[ProtoContract]
	public class FeederWptInstantTestLegacy : BaseVersionedDataAutoMember, IDataValidator, IComparable<FeederWptInstantTestLegacy>, IEquatable<FeederWptInstantTestLegacy>, IIsActive, IKey
    {
		public new const string ClassName = "FeederWptInstantTestLegacy";
		public const byte CurrentVersionValue = 1;

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(1)]
		public long Id { get; set; }

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoMember(2)]
		public int ClientId { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(3)]
		public bool IsActive { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(4)]
		public DateTime CreateDate { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(5)]
		public string WaterfallId { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(6)]
		public byte StatusTypeId { get; set; }

		public override bool SerializeUsingProtobuf => true;

		public override byte CurrentVersion => CurrentVersionValue;

		public object Key => Id;

		public FeederWptInstantTestLegacy()
		{ }

		public FeederWptInstantTestLegacy(WptInstantTestLegacy data)
		{
			Id = data.Id;
			// IsActive uses WebPageTestingStatusType, unlike the non-legacy class, and the raw
			// StatusTypeId is kept alongside it.
			IsActive = data.StatusTypeId == (byte)WebPageTestingStatusType.Active;
			CreateDate = data.CreateDate;
			ClientId = data.ClientId;
			WaterfallId = data.WaterfallId;
			StatusTypeId = data.StatusTypeId;
		}

		public FeederWptInstantTestLegacy(FeederWptInstantTestLegacy copyFrom) : base(copyFrom)
		{ }

		#region Sorting

		public int CompareTo(FeederWptInstantTestLegacy other) => Id.CompareTo(other.Id);
		#endregion Sorting

		#region Equality

		public bool Equals(FeederWptInstantTestLegacy other) => ObjectUtility.AutoMemberEquals(this, other);
		#endregion Equality

		#region Data Validation

		public bool IsDataValid() => Id > 0;
		#endregion Data Validation
	}
}
