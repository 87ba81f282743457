/*
 * Keeps a cache of URLs per site, reloads a dictionary of sonar default apps with a full or delta
 * query, and attaches associated rows to the active sites held in _list. ClearCache, under
 * _lockCache, either empties both cache maps or evicts only stale URLs from both. The
 * associated-object loaders share one LoggerTimer and one map of active sites keyed by Id. Each
 * loader filters its query to those Ids only when there are at most FeederJob.MaxItemsForFullScan
 * sites; otherwise it reads the whole table and drops unmatched rows in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
	{
		/// <summary>
		/// With no time, every cached entry is dropped. With a time, an entry goes when its
		/// last-seen time plus _maxCacheAge falls before it: seen at 10:00 with a one-hour age, it
		/// is evicted for any now after 11:00.
		/// </summary>
		public void ClearCache(DateTime? now = default(DateTime?))
		{
			lock (_lockCache)
			{
				if (!now.HasValue)
				{
					this._dictionarySiteToStoredUrls.Clear();
					this._dictionaryUrlToSiteAndLastSeenTime.Clear();
					return;
				}

				// Stale keys are gathered first because removing entries from a Dictionary while
				// enumerating it throws.
				List<string> list = new List<string>();
				foreach (KeyValuePair<string, Tuple<int, DateTime>> kvp in this._dictionaryUrlToSiteAndLastSeenTime)
				{
					if (kvp.Value.Item2 + FeederGlimpseSiteJob._maxCacheAge < now)
						list.Add(kvp.Key);
				}
				int grandTotal = list.Count;
				for (int i = 0; i < grandTotal; i++)
				{
					string s = list[i];
					int siteId = this._dictionaryUrlToSiteAndLastSeenTime[s].Item1;
					this._dictionaryUrlToSiteAndLastSeenTime.Remove(s);

					HashSet<string> hashSet;
					// The URL is also removed from its site's set so the two maps agree; a site
					// without a set is simply skipped.
					if (this._dictionarySiteToStoredUrls.TryGetValue(siteId, out hashSet))
						hashSet.Remove(s);
				}
			}
		}

		private void QuerySonarDefaultApps()
		{
			bool currentIsDelta = CurrentIsDelta;
			var sw = new LoggerTimer(Log, $"({(currentIsDelta ? "delta" : "full")})");
			var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 300);
			var pendingQuery_GlimpseSonarDefaultApp = hawkDataContext.GlimpseSonarDefaultApp;
			// The query window ends two hours after the timer started.
			var utcQueryEnd = sw.UtcStartTime.AddHours(2);
			DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
			var minInactiveChangeDate = utcQueryEnd - this._spanMaxInactiveChangeDateAgeInDays;
			// The delta lower bound is moved back five seconds so rows changed near the previous
			// maximum are read again; rereading them is harmless because rows are stored by Id.
			var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-5);
			// A delta query runs only when a dictionary already exists. Otherwise a full load
			// reads rows with StatusTypeId 0, plus, when _allowInactiveSites is set, rows changed
			// on or after minInactiveChangeDate.
			var query = (currentIsDelta && _dictionaryGlimpseSonarDefaultApps != null)
				? pendingQuery_GlimpseSonarDefaultApp.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd)
				: (_allowInactiveSites
					? pendingQuery_GlimpseSonarDefaultApp.Where(c => c.StatusTypeId == 0 || c.ChangeDate >= minInactiveChangeDate)
					: pendingQuery_GlimpseSonarDefaultApp.Where(c => c.StatusTypeId == 0));

			if (_dictionaryGlimpseSonarDefaultApps == null)
				_dictionaryGlimpseSonarDefaultApps = new Dictionary<int, GlimpseSonarDefaultApp>();

			// A full run starts empty so rows no longer returned are removed; a delta run keeps
			// earlier rows and overwrites them by Id.
			if (!currentIsDelta)
				_dictionaryGlimpseSonarDefaultApps.Clear();

			int counter = 0;
			foreach (GlimpseSonarDefaultApp o in query)
			{
				int keySonarDefaultApp = o.Id;
				_dictionaryGlimpseSonarDefaultApps[keySonarDefaultApp] = o;
				counter++;
			}
			// The timer is stopped only when at least one row was read.
			if (counter > 0)
			{
				sw.Counter = counter;
				sw.Stop();
			}
		}

		private void DoOptimizedQueryGlimpseSiteAssociatedObjects(IHawkDataContext hawkDataContext)
		{
			int glimpseSiteCount = _list?.Count ?? 0;
			if (glimpseSiteCount == 0)
				return;

			// Inactive sites get no associated objects; ToDictionary throws if two sites share an
			// Id.
			var glimpseSiteDict = _list.Where(x => x.IsActive).ToDictionary(f => f.Id);
			var t = new LoggerTimer(Log);
			DoOptimizedQueryGlimpseSiteAssociatedPackages(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedPageGroups(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedVariations(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedCustomDataElements(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedDataView(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedContentZones(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedPushApiEndpoints(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedScheduledTargeting(hawkDataContext, glimpseSiteDict, t);
			DoOptimizedQueryGlimpseSiteAssociatedGlimpseSiteBenchmark(hawkDataContext, glimpseSiteDict, t);
		}

		private static void DoOptimizedQueryGlimpseSiteAssociatedGlimpseSiteBenchmark(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
		{
			var query = hawkDataContext.AssociatedGlimpseSiteBenchmark.Select(c => c);
			// Above the threshold, the Id list is not sent with the query, and the TryGetValue
			// below discards rows for unknown sites.
			if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
				query = query.Where(filter =>
						glimpseSiteDict.Keys.Contains(filter.GlimpseSiteId));
			t.Start();
			foreach (AssociatedGlimpseSiteBenchmark o in query)
			{
				FeederGlimpseSite siteObject;
				// Only real-user-web or benchmark sites take ShareData, and a null value becomes
				// false.
				if (glimpseSiteDict.TryGetValue(o.GlimpseSiteId, out siteObject))
					if (siteObject.IsRealUserWeb || siteObject.IsBenchmark)
						siteObject.ShareData = o.ShareData ?? false;
				t.Counter++;
			}
			t.Suffix = "table=AssociatedGlimpseSiteBenchmarkItem";
			t.Stop();
		}

		private static void DoOptimizedQueryGlimpseSiteAssociatedScheduledTargeting(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
		{
			var query = hawkDataContext.AssociatedEndpointScheduledTargeting.Where(c => c.AssociatedObjectTypeId == (int)HawkObjectType.GlimpseSite);
			if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
				query = query.Where(filter => glimpseSiteDict.Keys.Contains(filter.AssociatedObjectId));
			t.Start();
			foreach (AssociatedEndpointScheduledTargeting item in query)
			{
				FeederGlimpseSite siteObject;
				// Rows are attached only to sites whose IsEndpointScheduledTestSiteValid is true.
				if (glimpseSiteDict.TryGetValue(item.AssociatedObjectId, out siteObject))
				{
					if (siteObject.IsEndpointScheduledTestSiteValid)
						siteObject.AddEndpointTargetedObject(item);
				}
				t.Counter++;
			}
			t.Suffix = "table=AssociatedEndpointScheduledTargeting";
			t.Stop();
		}

		private static void DoOptimizedQueryGlimpseSiteAssociatedPushApiEndpoints(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
		{
			var query = hawkDataContext.PushApiEndpointAssociation.Where(p => p.ObjectTypeId == (short)HawkObjectType.GlimpseSite);
			if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
				query = query.Where(filter => glimpseSiteDict.Keys.Contains((int)filter.ObjectId));
			t.Start();
			foreach (PushApiEndpointAssociation a in query)
			{
				FeederGlimpseSite siteObject;
				if (glimpseSiteDict.TryGetValue((int)a.ObjectId, out siteObject))
					siteObject.AddEndpointId(a.PushApiEndpointId);
				t.Counter++;
			}
			t.Suffix = "table=PushApiEndpointAssociation";
			t.Stop();
		}
	}
}
