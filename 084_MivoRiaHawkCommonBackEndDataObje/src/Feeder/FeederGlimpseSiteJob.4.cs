/*
 * Attaches associated data to glimpse sites already held in a dictionary keyed by site id: content
 * zones with their rules, data view ids, and insight tracepoints and indicators. Each method
 * builds a query, narrows it to the dictionary's keys only when the dictionary has at most
 * FeederJob.MaxItemsForFullScan entries, then streams the rows and attaches each one to its
 * matching site. The shared LoggerTimer is started before enumeration, counts rows, and is stopped
 * with a table suffix.
 */
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	using System.Collections.Generic;
	using System.Linq;

	using MivoRia.Common.Core.Log;

	using MivoRia.Common.Server.Feeder;
	using Interfaces.DataObjects;

	public partial class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
	{
		/// <summary>
		/// optimized query to get content zone associated with a glimpse site
		/// avoiding EF naive joins/group_concat etc.
		/// </summary>
		private static void DoOptimizedQueryGlimpseSiteAssociatedContentZones(
			IHawkDataContext hawkDataContext,
			Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
		{
			//query is structured in such way as to avoid left outer joins.
			var queryC = from c in hawkDataContext.ContentZone
				join d in hawkDataContext.ContentZoneRule on c.Id equals d.ContentZoneId
				where c.ObjectTypeId == (int)AvailableMivoRiaObjectTypes.GlimpseSite &&
				      c.StatusTypeId == 0
				select new ContentZoneQueryResult {ContentZone = c, ContentZoneRule = d};

			// Above the limit, no key list is sent to the database and every row of the site
			// object type is read; the TryGetValue check in the loop then drops rows for sites not
			// in the dictionary.
			if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
			{
				queryC = from filter in queryC
					where glimpseSiteDict.Keys.Contains(filter.ContentZone.ObjectId.Value)
					select filter;
			}

			// Started here because the query runs only when the loop enumerates it, so the timing
			// covers the database round trip.
			t.Start();

			// Keyed by content zone id so that every rule row of the same zone adds its rule to
			// one shared FeederContentZone instead of creating a new one per row.
			Dictionary<int, FeederContentZone> txStilltoFixDiscard = new Dictionary<int, FeederContentZone>();

			foreach (var queryResult in queryC)
			{
				if (glimpseSiteDict.TryGetValue(queryResult.ContentZone.ObjectId.Value, out var tmp))
				{
					var cz = queryResult.ContentZone;
					if (!txStilltoFixDiscard.TryGetValue(cz.Id, out var fcz))
						txStilltoFixDiscard[cz.Id] = fcz = new FeederContentZone(cz);
					// Later rule rows for a zone already on this site skip the add; the match
					// compares entity references, not ids.
					if (tmp.ListContentZones?.Find(tmp2 => cz == tmp2.ContentZone) == null) /* idempotent add */
						tmp.AddContentZone(fcz);
					fcz.Add(new FeederContentZoneRuleFlyweight(queryResult.ContentZoneRule));
				}

				// Counts every row read, including rows for sites missing from the dictionary.
				t.Counter++;
			}

			t.Suffix = "table=ContentZone&Rule";
			t.Stop();
		}

		private static void DoOptimizedQueryGlimpseSiteAssociatedDataView(IHawkDataContext hawkDataContext,
			Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
		{
			var queryC = from c in hawkDataContext.DataViewAssociation
				where c.ObjectTypeId == (int) AvailableMivoRiaObjectTypes.GlimpseSite
				select c;

			if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
			{
				queryC = from filter in queryC
					where glimpseSiteDict.Keys.Contains(filter.ObjectId.Value)
					select filter;
			}

			t.Start();

			foreach (var queryResult in queryC)
			{
				if (glimpseSiteDict.TryGetValue((int) queryResult.ObjectId, out var tmp))
					tmp.AddDataViewId(queryResult.DataViewId);

				t.Counter++;
			}

			t.Suffix = "table=DataViewAssociation";
			t.Stop();
		}


		private static void DoOptimizedQueryGlimpseSiteAssociatedCustomDataElements(
			IHawkDataContext hawkDataContext,
			Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
		{
			var queryC = from c in hawkDataContext.CustomTestDataElement
				join d in hawkDataContext.CustomTestDataElementAssociation on c.Id equals d.CustomTestDataElementId
				where d.ObjectTypeId == (int)AvailableMivoRiaObjectTypes.GlimpseSite &&
				      c.StatusTypeId == 0
				select new CustomTestDataElementQueryResult
					{CustomTestDataElement = c, CustomTestDataElementAssoc = d};

			if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
			{
				queryC = from filter in queryC
					where glimpseSiteDict.Keys.Contains((int) filter.CustomTestDataElementAssoc.ObjectId)
					select filter;
			}

			t.Start();

			foreach (var queryResult in queryC)
			{
				if (glimpseSiteDict.TryGetValue((int) queryResult.CustomTestDataElementAssoc.ObjectId, out var tmp))
				{
					var ctde = queryResult.CustomTestDataElement;
					// Element types other than these two are skipped, though the row is still
					// counted.
					switch ((AvailableCustomTestDataType) queryResult.CustomTestDataElement.CustomTestDataTypeId)
					{
						case AvailableCustomTestDataType.AdvancedScriptInsightsTracepoint:
							tmp.AddInsightTracepoint(ctde.Id, ctde.Token);
							break;
						case AvailableCustomTestDataType.AdvancedScriptInsightsIndicator:
							tmp.AddInsightIndicator(ctde.Id, ctde.Token);
							break;
					}
				}

				t.Counter++;
			}

			t.Suffix = "table=CustomTestDataElement&Association";
			t.Stop();
		}
	}
}
