/*
 * Feeds stack map mapped services: it loads each service with its stack map data associations, geo
 * filters and service-to-service links, and queues deletions found in the change log. When a pass
 * did no writing, post-work rebuilds derived caches and then the inbound/outbound graph.
 * UpdateCache groups services by smartboard, collects per-test excluded services and builds the
 * internet service details lookup from the custom internet service feed.
 * PopulateAllInboundOutboundAssociatedServices then links services, rejecting self links, cycles
 * and over-long chains. Both rebuilds hold the shared dictionary lock; UpdateCache fills fresh
 * collections and swaps them in at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using AvailableObjectType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableObjectType;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Feeding of StackMapMappedService
	/// </summary>
	public partial class FeederStackMapMappedServiceJob : FeederGenericJob<int, FeederStackMapMappedService, StackMapMappedService>
	{
		public static FeederStackMapMappedServiceJob Instance { get; private set; }
		public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed
		{
			get { return FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.LogServersBgp | FeederMachineJob.SendToMachineFlags.LogServersWpt; }
		}
		/// <summary>
		/// Replaced as a whole by each UpdateCache run that gets past the load check.
		/// </summary>
		internal InternetServiceDetailsLookupGroup LookupGroup { get; private set; }

		/// <summary>
		/// Depth cap for CheckAssociations: each walk starts at depth 0, so a walk fails once a
		/// chain reaches depth 101 below its start.
		/// </summary>
		readonly int MaxAssociationsChain = 100;

		public FeederStackMapMappedServiceJob() : base(false)
		{
			ObjectType = AvailableObjectType.StackMapService;
		}
		/// <summary>
		/// The finally block means linking still runs if UpdateCache throws, and also when
		/// UpdateCache returns early because the custom internet service feed has not loaded.
		/// </summary>
		protected override void DoPostWork(bool didWriting)
		{
			if (!didWriting)
			{
				try
				{

					UpdateCache();
				}
				finally
				{
					PopulateAllInboundOutboundAssociatedServices();
				}
			}
		}

		protected override void DoAssociatedQueries()
		{
			IHawkDataContext ctx = FeederUtilityEF.GetHawkDataContextEF(Connection);

			// STACK MAP DATA ASSOCIATIONS
			IQueryable<DataObjectsEF.InternetServiceStackMapDataAssociation> objectStackMap = ctx.InternetServiceStackMapDataAssociation;
			// Only rows owned by stack map services are taken, so associations of other owner
			// types that share an id don't attach here.
			IQueryable<DataObjectsEF.InternetServiceStackMapDataAssociation> objectAllStackMap =
				from a in objectStackMap
				where a.ServiceObjectTypeId == (int)AvailableObjectType.StackMapService
				select a;
			// Each call pairs a query with an adder per row and a filter that narrows rows to
			// owner ids that are keys of the loaded dictionary.
			DoAssociationQuery(
				"internet-service-stack-map-data-association",
				ctx,
				objectAllStackMap,
				(FeederStackMapMappedService feeder, InternetServiceStackMapDataAssociation stackMapAssoc) => feeder.AddStackMapDataAssociation(stackMapAssoc),
				(q, dictionary) => q.Where(item => dictionary.Keys.Contains(item.ServiceObjectId)),
				dataAssociation => dataAssociation.ServiceObjectId);

			//GEO FILTER.
			IQueryable<AssociatedStackMapMappedServiceGeoFilter> objectGeoFilter = ctx.AssociatedStackMapMappedServiceGeoFilter;
			IQueryable<AssociatedStackMapMappedServiceGeoFilter> objectAllGeoFilter =
				from a in objectGeoFilter
				select a;
			// Unlike the other two calls, no owner-id selector is passed here.
			DoAssociationQuery(
				"associated-stack-map-mapped-service-geo-filter",
				ctx,
				objectAllGeoFilter,
				(FeederStackMapMappedService feeder, AssociatedStackMapMappedServiceGeoFilter stackMapGeoFilter) => feeder.AddStackMapGeoIpFilter(stackMapGeoFilter),
				(q, dictionary) => q.Where(item => dictionary.Keys.Contains(item.StackMapMappedServiceId)));

			//INBOUND/OUTBOUND	
			IQueryable<DataObjectsEF.StackMapMappedServiceAssociation> objectStackMapAssociationMap = ctx.StackMapMappedServiceAssociation;
			IQueryable<DataObjectsEF.StackMapMappedServiceAssociation> objectAllStackMapAssociationMap =
				from a in objectStackMapAssociationMap
				select a;
			DoAssociationQuery(
				"stack-map-mapped-service-assocition",
				ctx,
				objectAllStackMapAssociationMap,
				(FeederStackMapMappedService feeder, StackMapMappedServiceAssociation stackMapServiceAssoc) => feeder.AddStackMapServiceAssociation(stackMapServiceAssoc),
				(q, dictionary) => q.Where(item => dictionary.Keys.Contains(item.StackMapMappedServiceId)),
				dataAssociation => dataAssociation.StackMapMappedServiceId);
		}

		/// <summary>
		/// Keys read from the JSON in ChangeLog.ChangeData: change type, object id and object type.
		/// </summary>
		private const string ChangeLogKeyChangeType = "ct";
		private const string ChangeLogKeyId = "id";
		private const string ChangeLogKeyObjectType = "ot";
		protected override void HandleDeletedItemsFeed(IDbConnection conn, DateTime maxChangeDatePrevUtcPlusBuffer, DateTime utcNow)
		{
			LoggerTimer logger = new LoggerTimer(Log, $"({AvailableObjectType.StackMapService})");
			IHawkDataContext ctx = FeederUtilityEF.GetHawkDataContextEF(conn);
			IQueryable<DataObjectsEF.ChangeLog> objectChangeLog = ctx.ChangeLog;
			// The window starts at the later of the previous mark plus buffer and now minus
			// MaxDeletedAgeSec, so a very old mark is clamped and at most MaxDeletedAgeSec seconds
			// of history are scanned.
			DateTime dateFrom = DateTimeUtility.Max(maxChangeDatePrevUtcPlusBuffer, logger.UtcStartTime.AddSeconds(-ChangeLogUtilityEF.MaxDeletedAgeSec));
			DateTime dateTo = utcNow.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);

			// The ChangeData Contains tests are a coarse text prefilter; AddDeletedItems checks
			// the parsed values exactly.
			IQueryable<DataObjectsEF.ChangeLog> objectsChangeLog =
				from c in objectChangeLog
				where c.ChangeDate > dateFrom && c.ChangeDate < dateTo &&
						c.ObjectTypeId == 163 &&
						new byte[] { 1, 2 }.Contains(c.ChangeTypeId) && // update, delete
						c.ChangeData.Contains(String.Format("\"{0}\":{1}", ChangeLogKeyObjectType, (byte)AvailableObjectType.StackMapService)) &&
						c.ChangeData.Contains(String.Format("\"{0}\":{1}", ChangeLogKeyChangeType, (byte)ChangeLogUtilityEF.ChangeType.DeleteObject))
				select c;

			// One JsonObject is reused; Parse is called on it again for each row.
			JsonObject json = new JsonObject();
			int deletedCount = 0;
			foreach (DataObjectsEF.ChangeLog change in objectsChangeLog)
			{
				// A row that fails to parse or walk is skipped and the count goes on with the next
				// row.
				try
				{
					json.Parse(change.ChangeData, JsonObject.StringType.NotSpecified, false);
					deletedCount += AddDeletedItems(json);
				}
				catch
				{
				}
			}
			logger.Counter = deletedCount;
			logger.Stop();
		}
		/// <summary>
		/// Counts and queues a deleted item for every JSON dictionary, at any depth, whose "ot" and
		/// "ct" match and whose "id" is an integer. E.g.
		/// {"ot":S,"ct":D,"id":5,"x":[{"ot":S,"ct":D,"id":6}]} queues ids 5 and 6 and returns 2.
		/// </summary>
		private int AddDeletedItems(JsonObject json)
		{
			int deletedCount = 0;
			if (json.IsArray)
			{
				foreach (JsonObject obj in json.ArrayObject)
				{
					deletedCount += AddDeletedItems(obj);
				}
			}
			else if (json.IsDictionary)
			{
				IDictionary<string, JsonObject> dictionary = json.DictionaryObject;
				JsonObject objObjectType, objChangeType, objId;
				if (dictionary.TryGetValue(ChangeLogKeyObjectType, out objObjectType) && objObjectType.IsInteger && objObjectType.IntegerObject == (int)AvailableObjectType.StackMapService &&
					dictionary.TryGetValue(ChangeLogKeyChangeType, out objChangeType) && objChangeType.IsInteger && objChangeType.IntegerObject == (byte)ChangeLogUtilityEF.ChangeType.DeleteObject &&
					dictionary.TryGetValue(ChangeLogKeyId, out objId) && objId.IsInteger)
				{
					Add(ConstructDeletedItem(objId.IntegerObject));
					deletedCount++;
				}
				// Values are searched even after a match, so nested entries inside a matching
				// dictionary are also found.
				foreach (var dict in dictionary.Values)
				{
					deletedCount += AddDeletedItems(dict);
				}
			}
			return deletedCount;
		}

		/// <summary>
		/// Test id to ids of stack map services excluded for that test; UpdateCache replaces it.
		/// </summary>
		Dictionary<long, HashSet<int>> _dictionaryTestExcludes = new Dictionary<long, HashSet<int>>();
		/// <summary>
		/// Rebuilds the inbound/outbound links of all services from their service associations.
		/// Associations are checked in dictionary order against links already accepted in this run,
		/// so which member of a cycle is rejected depends on that order.
		/// </summary>
		public void PopulateAllInboundOutboundAssociatedServices()
		{
			lock (_lockDictionary)
			{
				if (CountDictionary > 0)
				{
					foreach (var eachFeeder in _dictionary.Values)
					{
						// Links are rebuilt from scratch; without the reset they would pile up
						// across runs.
						eachFeeder.ResetServiceAssociations();
					}

					HashSet<int> visitedServices = new HashSet<int>();
					// CHAINING;
					foreach (var eachFeeder in _dictionary.Values)
					{
						if (eachFeeder.ListStackMapServiceAssociations?.Count > 0)
						{
							foreach (var eachAssociation in eachFeeder.ListStackMapServiceAssociations)
							{
								AvailableStackMapServiceAssociationType associationType = eachAssociation.ServiceAssociationType;
								// A link from a service to itself is marked Conflict and never
								// added.
								if (eachAssociation.StackMapMappedServiceId == eachAssociation.AssociatedStackMapMappedServiceId)
								{
									eachAssociation.Status = AvailableStackMapServiceAssociationStatus.Conflict;
								}
								else
								{
									FeederStackMapMappedService serviceFrom, serviceTo;
									_dictionary.TryGetValue(eachAssociation.StackMapMappedServiceId, out serviceFrom);
									_dictionary.TryGetValue(eachAssociation.AssociatedStackMapMappedServiceId, out serviceTo);
									// If either end is not in the feed, the association is skipped
									// and its status is left as it was.
									if (serviceFrom != null && serviceTo != null)
									{
										// Inbound
										bool isInbound = associationType == AvailableStackMapServiceAssociationType.Inbound;
										visitedServices.Clear();

										AvailableStackMapServiceAssociationStatus status = AvailableStackMapServiceAssociationStatus.New;
										// The first walk fills visitedServices with everything
										// reachable from serviceFrom against the new edge's
										// direction; the second starts at serviceTo, and finding
										// it already visited means the edge closes a cycle. E.g.
										// with A outbound to B accepted, a new Outbound B to A
										// walks inbound from B (B, A), then starts at A, already
										// visited, giving InvalidCreatesCycle.
										if (CheckAssociations(serviceFrom, !isInbound, 0, ref status, ref visitedServices) ||
											CheckAssociations(serviceTo, isInbound, 0, ref status, ref visitedServices))
										{
											// Status is written only for rejected associations;
											// accepted ones are not touched here.
											eachAssociation.Status = status;
											continue;
										}

										// Inbound means serviceTo flows into serviceFrom; Outbound
										// means serviceFrom flows into serviceTo. Types other than
										// these two are checked but add no link.
										if (associationType == AvailableStackMapServiceAssociationType.Inbound)
										{
											// for inbound chain - this is "any" service inbound
											serviceFrom.AddInboundFrom(serviceTo);
											// for outbound chain - this is "any" service outbound - essentially caller/callee
											serviceTo.AddOutboundTo(serviceFrom);
										}
										else if (associationType == AvailableStackMapServiceAssociationType.Outbound)
										{
											serviceTo.AddInboundFrom(serviceFrom);
											serviceFrom.AddOutboundTo(serviceTo);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks the inbound (or outbound) links from a service, adding each service met to
		/// visitedServices. The first walk starts from one end of a new link, the second from the
		/// other: if the second walk's start was already reached, the link would close a cycle.
		/// True (with status set) when the link must be rejected.
		/// </summary>
		private bool CheckAssociations(FeederStackMapMappedService service, bool inbound, int depth, ref AvailableStackMapServiceAssociationStatus status, ref HashSet<int> visitedServices)
		{
			if (depth > MaxAssociationsChain)
			{
				status = AvailableStackMapServiceAssociationStatus.InvalidTooManyAssociations;
				return true;
			}
			if (!visitedServices.Add(service.Id))
			{
				if (depth > 0) return false; // reached before through another branch
				status = AvailableStackMapServiceAssociationStatus.InvalidCreatesCycle;
				return true;
			}
			// Follows the same direction at every depth, so one walk only goes upstream or only
			// downstream.
			var next = inbound ? service.ListInboundAssociations : service.ListOutboundAssociations;
			if (next != null)
			{
				foreach (var each in next)
				{
					if (CheckAssociations(each, inbound, depth + 1, ref status, ref visitedServices)) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null for a null or empty list. A service flagged primary wins; otherwise the
		/// root with outbound but no inbound links and the most outbound links is taken.
		/// </summary>
		public FeederStackMapMappedService FindPrimaryService(List<FeederStackMapMappedService> listStackMapServicesUsed)
		{
			FeederStackMapMappedService resultService = null;
			if (listStackMapServicesUsed == null) return resultService;

			// if it is marked to be a primary service
			resultService = listStackMapServicesUsed.Find(s => IsStackMapPrimaryService(s));
			if (resultService != null) return resultService;

			// look for a service that only has outbound relationships - means only it knows about everything else
			resultService = listStackMapServicesUsed.Where(s => ObjectUtility.SafeCount(s.ListOutboundAssociations) > 0 && ObjectUtility.SafeCount(s.ListInboundAssociations) == 0)
				.Aggregate((FeederStackMapMappedService)null, (max, current) => max == null || current.ListOutboundAssociations.Count > max.ListOutboundAssociations.Count ? current : max);
			// The Aggregate uses a strict greater-than, so on a tie the earlier service in the
			// list is kept; with no qualifying root the null seed is returned.
			return resultService;
		}

		/// <summary>
		/// Passes null to lookupData when the test has no excluded services.
		/// </summary>
		public void PopulateExcludes(InternetServiceTestLookupData lookupData, long testId)
		{
			HashSet<int> excludedServices;
			_dictionaryTestExcludes.TryGetValue(testId, out excludedServices);
			lookupData.PopulateExcludes(excludedServices);
		}

		/// <summary>
		/// Smartboard id to its services, sorted by Id; rebuilt by UpdateCache.
		/// </summary>
		Dictionary<int, List<FeederStackMapMappedService>> _dictionarySmartboardIdToServices = new Dictionary<int, List<FeederStackMapMappedService>>();
		/// <summary>
		/// Internet service details id to details, for services that had details on the last
		/// rebuild.
		/// </summary>
		internal Dictionary<int, FeederInternetServiceDetails> DictionaryIdToInternetServiceDetails { get; private set; } = new Dictionary<int, FeederInternetServiceDetails>();

		/// <summary>
		/// Rebuilds the smartboard grouping, test excludes, details map and LookupGroup from the
		/// current feed. Nothing changes until the custom internet service job has loaded.
		/// </summary>
		public void UpdateCache()
		{
			lock (_lockDictionary)
			{
				var isJob = FeederCustomInternetServiceJob.Instance;
				//Hold until we load the feed
				if (isJob?.HasDataLoaded != true)
					return;
				var lookupGroup = new InternetServiceDetailsLookupGroup(false, false);
				Dictionary<long, HashSet<int>> dictionaryTestExcludes = new Dictionary<long, HashSet<int>>();
				var dictionaryIdToInternetServiceDetails = new Dictionary<int, FeederInternetServiceDetails>();
				var dictionarySmartboardIdToServices = new Dictionary<int, List<FeederStackMapMappedService>>();

				if (CountDictionary > 0)
				{
					foreach (var feeder in _dictionary.Values)
					{
						List<FeederStackMapMappedService> list;
						// Every service is grouped by smartboard, including those skipped below
						// for having no data associations.
						if (!dictionarySmartboardIdToServices.TryGetValue(feeder.SmartboardId, out list))
							dictionarySmartboardIdToServices[feeder.SmartboardId] = list = new List<FeederStackMapMappedService>();
						list.Add(feeder);
						if (feeder.CountStackMapDataAssociations == 0)
							continue;
						// Services from a system service always become excludes and add no
						// details.
						if (feeder.IsFromSystemService)
						{
							AddExcludeServices(feeder, dictionaryTestExcludes);
						}
						else
						{
							FeederCustomInternetService isService = isJob[feeder.ServiceObjectId];
							if (isService != null)
							{
								// A service with no details, or one not set to include, is
								// excluded for its tests; one not set to include but with details
								// still gets its details added below.
								if (isService.CountDetails == 0 || !isService.IsInclude)
								{
									AddExcludeServices(feeder, dictionaryTestExcludes);
									if (isService.CountDetails == 0)
										continue;
								}
								List<FeederInternetServiceDetails> listIsDetails = isService.ListDetails;
								// Details are registered in the lookup under this stack map
								// service id together with its data associations.
								FeederInternetServiceJob.UpdateDetailsLookup(lookupGroup, feeder.Id, listIsDetails, false, feeder.ListStackMapDataAssociations);
								// Internet service details
								foreach (FeederInternetServiceDetails details in listIsDetails)
								{
									dictionaryIdToInternetServiceDetails[details.Id] = details;
								}
							}
						}
					}
				}

				// Internet Service Details to stack map service
				LookupGroup = lookupGroup;
				// Sorting by Id makes FindAllServicesForSmarboard return services in ascending id
				// order.
				foreach (List<FeederStackMapMappedService> list in dictionarySmartboardIdToServices.Values)
				{
					list.Sort((s1, s2) => s1.Id.CompareTo(s2.Id));
				}
				// The new collections are assigned only after they are complete.
				_dictionarySmartboardIdToServices = dictionarySmartboardIdToServices;
				_dictionaryTestExcludes = dictionaryTestExcludes;
				DictionaryIdToInternetServiceDetails = dictionaryIdToInternetServiceDetails;
			}
		}
		/// <summary>
		/// Adds the service id to the exclude set of every test it is associated with; other object
		/// types are ignored and repeated ids collapse in the HashSet.
		/// </summary>
		private void AddExcludeServices(FeederStackMapMappedService service, Dictionary<long, HashSet<int>> dictionaryTestExcludes)
		{
			foreach (FeederInternetServiceStackMapDataAssociation eachAssociation in service.ListStackMapDataAssociations)
			{
				if (eachAssociation.ObjectType == AvailableObjectType.Test)
				{
					HashSet<int> list;
					if (!dictionaryTestExcludes.TryGetValue(eachAssociation.ObjectId, out list))
					{
						list = new HashSet<int>();
						dictionaryTestExcludes[eachAssociation.ObjectId] = list;
					}
					list.Add(service.Id);
				}
			}
		}
		/// <summary>
		/// False when there is no Instance or no service with that id.
		/// </summary>
		public static bool IsStackMapPrimaryService(int serviceId)
		{
			return IsStackMapPrimaryService(Instance?[serviceId]);
		}
		/// <summary>
		/// A null service or a null type compares as 0 against PrimaryInternetService.
		/// </summary>
		public static bool IsStackMapPrimaryService(FeederStackMapMappedService feederService)
		{
			return (int) AvailableInternetServiceType.PrimaryInternetService == (int) (feederService?.InternetServiceType ?? 0);
		}
		/// <summary>
		/// Returns null for an unknown smartboard; otherwise the cached sorted list itself.
		/// </summary>
		public List<FeederStackMapMappedService> FindAllServicesForSmarboard(int smartboardId)
		{
			List<FeederStackMapMappedService> list;
			_dictionarySmartboardIdToServices.TryGetValue(smartboardId, out list);
			return list;
		}

		/// <summary>
		/// Null when the service has no association list; otherwise a lazily evaluated sequence of
		/// test ids, which may repeat.
		/// </summary>
		public IEnumerable<long> FindTestsAssociatedWithStackMapService(FeederStackMapMappedService stackMapMappedService)
		{
			var listAssociations = stackMapMappedService.ListStackMapDataAssociations;
			if (listAssociations == null)
			{
				return null;
			}

			return listAssociations.Where(assoc => assoc.ObjectType == AvailableObjectType.Test).Select(assoc => assoc.ObjectId);
		}
	}
}
