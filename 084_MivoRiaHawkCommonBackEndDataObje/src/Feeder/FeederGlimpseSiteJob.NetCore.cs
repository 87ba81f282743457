using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
	{
		void DoGlimpseSiteDataViewQuery()
		{
			LoggerTimer timer = new LoggerTimer(Log);
			IHawkDataContext oDB = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var lstSites = _list;
			var dbSet = oDB.DataViewAssociation;
			int iAssetCount = lstSites.Count;
			int iAssetIndex = 0;
			const byte sob = (byte)AvailableObjectType.GlimpseSite;
			int glimpseSiteId = 0;
			// The query captures glimpseSiteId by reference, so each enumeration below reruns it
			// with the site id current at that moment; the assignment must come before the
			// foreach.
			IQueryable<DataViewAssociation> q = dbSet.Where(c => (c.ObjectTypeId == sob && c.ObjectId == glimpseSiteId));

			while (iAssetIndex < iAssetCount)
			{
				FeederGlimpseSite site = lstSites[iAssetIndex++];
				if (!site.IsActive)
					continue;
				glimpseSiteId = site.Id;
				// Enumerating q issues a fresh database query per active site; inactive sites are
				// skipped and never queried.
				foreach (DataViewAssociation rec in q)
				{
					// Only associations the site reports as newly added are counted, so a repeated
					// data view id does not raise the counter.
					if (site.AddDataViewId(rec.DataViewId) == true)
						timer.Counter += 1;
				}
			}
			timer.Stop();
		}

		void DoGlimpseSiteContentZoneQuery()
		{
			LoggerTimer timer = new LoggerTimer(Log);
			IHawkDataContext oDB = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var lstSites = _list;
			var dbSet = oDB.ContentZone;
			int iAssetCount = lstSites.Count;
			int iAssetIndex = 0;
			const byte sob = (byte)AvailableObjectType.GlimpseSite;
			int glimpseSiteId = 0;
			// Same captured-variable pattern as the data view query: glimpseSiteId is read each
			// time q is enumerated, not when q is built.
			IQueryable<ContentZone> q = dbSet.Where(c => (c.ObjectTypeId == sob && c.ObjectId == glimpseSiteId));

			while (iAssetIndex < iAssetCount)
			{
				FeederGlimpseSite site = lstSites[iAssetIndex++];
				if (!site.IsActive)
					continue;
				glimpseSiteId = site.Id;
				// ToList materialises the zones before the rule queries run on the same context,
				// so the zone reader is closed before DoQueryContentZoneRules opens its own query.
				foreach (ContentZone rec in q.ToList())
				{
					FeederContentZone contentZone = new FeederContentZone(rec);
					// Rules are attached before the zone is added to the site, so the site never
					// holds a zone without its rules.
					DoQueryContentZoneRules(contentZone, oDB);
					if (site.AddContentZone(contentZone) == true)
						timer.Counter += 1;
				}
			}
			timer.Stop();
		}

		private void DoQueryContentZoneRules(FeederContentZone contentZone, IHawkDataContext context)
		{
			LoggerTimer timer = new LoggerTimer(Log);
			int contentZoneId = 0;
			// contentZoneId is captured by the query; it must be set before enumeration, which
			// happens after the active check.
			IQueryable<ContentZoneRule> q = context.ContentZoneRule.Where(c => (c.ContentZoneId == contentZoneId));

			// Inactive zones get no rules and the timer is left unstopped.
			if (!contentZone.IsActive)
				return;
			contentZoneId = contentZone.Id;
			foreach (ContentZoneRule rec in q)
			{
				contentZone.Add(new FeederContentZoneRuleFlyweight(rec));
				timer.Counter += 1;
			}
			timer.Stop();
		}

		/// <summary>
		/// Queries the database for the scheduled target records associated with the Glimpse Sites.
		/// </summary>
		private void DoGlimpseSiteScheduledTargetingQuery()
		{
			LoggerTimer timer = new LoggerTimer(Log);
			IHawkDataContext oDB = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var lstSites = this._list;
			var dbSet = oDB.AssociatedEndpointScheduledTargeting;
			int iAssetCount = lstSites.Count;
			int iAssetIndex = 0;
			const byte az = (byte)AvailableObjectType.GlimpseSite;
			int siteId = 0;
			// The query reads siteId at enumeration time, so setting siteId inside the loop
			// retargets it per site.
			IQueryable<AssociatedEndpointScheduledTargeting> q = dbSet.Where(c => (c.AssociatedObjectTypeId == az && c.AssociatedObjectId == siteId));
			FeederGlimpseSite site;

				while (iAssetIndex < iAssetCount)
				{
				site = this._list[iAssetIndex++];
				// Sites without a valid scheduled endpoint test setup are skipped, so they never
				// query or receive targeting records.
				if (!site.IsActive || !site.IsEndpointScheduledTestSiteValid)
					continue;
				siteId = site.Id;
				foreach (AssociatedEndpointScheduledTargeting rec in q)
				{
					if (site.AddEndpointTargetedObject(rec) == true)
						timer.Counter += 1;
				}
			}

			timer.Stop();
		}


		/// <summary>
		/// Queries the database for the benchmark records associated with the Glimpse Sites.
		/// </summary>
		private void DoGlimpseSiteAssociatedGlimpseSiteBenchmarkQuery()
		{
			LoggerTimer timer = new LoggerTimer(Log);
			IHawkDataContext oDB = FeederUtilityEF.GetHawkDataContextEF(Connection);
			IQueryable<AssociatedGlimpseSiteBenchmark> q =
				oDB.AssociatedGlimpseSiteBenchmark.Select<AssociatedGlimpseSiteBenchmark, AssociatedGlimpseSiteBenchmark>(c => c);
			int iAssetCount = _list.Count;
			int iAssetIndex = 0;
			FeederGlimpseSite site;
			Dictionary<int, bool> dictionarySiteIdToShareData = new Dictionary<int, bool>();

			foreach (AssociatedGlimpseSiteBenchmark rec in q)
			{
				// Dictionary.Add throws if two benchmark rows share a GlimpseSiteId; a null
				// ShareData is treated as false.
				dictionarySiteIdToShareData.Add(rec.GlimpseSiteId, rec.ShareData ?? false);
			}

			while (iAssetIndex < iAssetCount)
			{
				site = this._list[iAssetIndex++];
				if (!site.IsActive || !site.IsBenchmark)
					continue;
				// Only active benchmark sites are updated; a site with no benchmark row keeps its
				// current ShareData.
				if (dictionarySiteIdToShareData.TryGetValue(site.Id, out var v) == true)
					site.ShareData = v;
			}
			timer.Stop();
		}



		/// <summary>
		///     Finds an existing Glimpse site given an input URL, or 0 if not found.
		/// </summary>
		/// <param name="referrerUrl">
		///     Referral URL passed from Gibraltar
		/// </param>
		/// <returns>
		///     The caller is responsible for doing any Site protocol lookups if necessary, otherwise we
		///     will always assume HTTP.
		/// </returns>
		/// <remarks>
		///     This method is called frequently throughout our infrastructure, including serialization and
		///     packet level operations (i.e. the Referrer URL is embedded in it). It needs to be as exceedingly
		///     fast as possible.
		/// </remarks>
		public int FindMatchingSite(string referrerUrl, DateTime now)
		{
			// Two locks are taken in turn, never nested: the URL cache first, then the site
			// dictionary for a full scan on a miss.
			int ret;

			//
			// Fast lookup -- cached data of URL to Site ID/Last Seen Time
			//
			lock (_lockCache)
			{
				if (_dictionaryUrlToSiteAndLastSeenTime.TryGetValue(referrerUrl, out var existingSiteAndLastSeenTimeTuple) == true)
				{
					ret = existingSiteAndLastSeenTimeTuple.Item1;
					// A hit refreshes the last-seen time while keeping the cached site id.
					_dictionaryUrlToSiteAndLastSeenTime[referrerUrl] = new Tuple<int, DateTime>(ret, now);
					return ret;
				}
			}
			//
			// Slow way -- iterate through each site looking for a match
			//
			lock (_lockDictionary)
			{
				// On a miss the first site whose host matches wins, so the result depends on
				// dictionary enumeration order when several sites match.
				foreach (var kvp in _dictionary)
				{
					if (kvp.Value.IsHostMatch(referrerUrl) == true)
					{
						ret = kvp.Key;
						// Only matches are cached; a URL matching no site is rescanned on every
						// call and returns 0.
						CacheUrl(ret, referrerUrl, now);
						//
						// Finally, if the host seems to match, then return that site ID, otherwise we return 0 if none are found.
						//
						return ret;
					}
				}
			}
			return 0;
		}

		public List<int> GetSiteIdsInDivision(int divisionId, List<int> list = null)
		{
			// LookupSitesByDivisionId already returns a copy, so appending to the caller's list
			// never touches the index.
			if (LookupSitesByDivisionId(divisionId, out var sites) == true)
			{
				if (list == null)
					list = new List<int>(sites.Count);
				list.AddRange(from g in sites
							  select g.Id);
				return list;
			}
			// A caller-supplied list is returned unchanged when the division is unknown; otherwise
			// a new empty list is returned.
			return list ?? new List<int>();
		}

		/// <summary>
		/// Performs a lookup on the sonargroup configurations for a single sonargroup
		/// </summary>
		public bool LookupSonarGroupConfiguration(int sonarGroupId, out RealUser.GlimpseSonarConfigurationData config)
		{
			config = null;
			// A null dictionary leaves config null, so the lookup reports false before the
			// dictionaries are built.
			_dictionarySonarGroupConfigurations?.TryGetValue(sonarGroupId, out config);
			return config != null;
		}


		/// <summary>
		/// Performs a lookup on the division to sonar group lookup.
		/// </summary>
		/// <remarks>
		/// This is an inverted index from division to sonar group to list of associated sites.
		/// While DivisionId = 0 is allowed and one of the keys, SonarGroupId cannot be 0 within the
		/// dictionary. This implies that any dictionary lookups on SonarGroupId should protect against
		/// a 0 value for the sonar group id.
		/// </remarks>
		public bool LookupSonarGroupSitesByDivision(int divisionId, out Dictionary<int, List<FeederGlimpseSite>> dictionarySonarGroupSites)
		{
			dictionarySonarGroupSites = null;
			_dictionaryDivisionToSonarGroupSites?.TryGetValue(divisionId, out dictionarySonarGroupSites);
			return dictionarySonarGroupSites != null;
		}


		/// <summary>
		/// Performs a lookup on the Sites for the particular Division and returns a copy of the
		/// matching list.
		/// </summary>
		/// <remarks>
		/// This is an inverted index from division to sites. This operates at the fastest speed but
		/// will *still* return the complete list of sites even if they do not have a sonar group asssociated
		/// with them.
		/// While DivisionId = 0 is allowed and one of the keys, SonarGroupId cannot be 0 within the
		/// dictionary. This implies that any dictionary lookups on SonarGroupId should protect against
		/// a 0 value for the sonar group id.
		/// </remarks>
		public bool LookupSitesByDivisionId(int divisionId, out List<FeederGlimpseSite> list)
		{
			list = null;
			// The copy lets callers modify the result without altering the shared index.
			if (_dictionaryDivisionToSites?.TryGetValue(divisionId, out var sites) == true)
				list = new List<FeederGlimpseSite>(sites);
			return list != null;
		}

		/// <summary>
		/// Performs a lookup on Sites based on Client ID
		/// </summary>
		/// <remarks>
		/// This is an inverted index from client to sites.
		/// </remarks>
		public bool LookupSitesByClientId(int clientId, out List<FeederGlimpseSite> list)
		{
			list = null;
			// Unlike the division and sonar group lookups, this returns the indexed list itself,
			// not a copy.
			return _dictionaryClientToSites?.TryGetValue(clientId, out list) == true;
		}

		/// <summary>
		/// Performs a lookup on Sites based on Partition ID
		/// </summary>
		/// <remarks>
		/// This is an inverted index from partition to sites.
		/// </remarks>
		public bool LookupSitesByPartitionId(int partitionId, out List<FeederGlimpseSite> list)
		{
			list = null;
			return _dictionaryPartitionToSites?.TryGetValue(partitionId, out list) == true;
		}

		/// <summary>
		/// Performs a lookup on the Sites for the particular sonar group.
		/// </summary>
		/// <remarks>
		/// This is an inverted index from sonar group to sites.
		/// While one and only SonarGroupId = 0 is allowed, this exception should be applied very selectively.
		/// </remarks>
		public bool LookupSonarGroupSites(int sonarGroupId, out List<FeederGlimpseSite> list)
		{
			list = null;
			// Returns a copy, like LookupSitesByDivisionId.
			if (_dictionarySonarGroupSites?.TryGetValue(sonarGroupId, out var sites) == true)
				list = new List<FeederGlimpseSite>(sites);
			return list != null;
		}

		internal EndpointScheduledTestsTargeted LookoupAllEndpointScheduledTestsByDevice(int sonarGroupId, long deviceId)
		{
			EndpointScheduledTestsTargeted scheduledTests = null;
			//
			// Short-circuit any lookups if we don't have a device id, we don't want to match everything
			//
			if (deviceId == 0L)
				return null;
			lock (_lockEndpointScheduledTestsTargeting)
			{
				if (_dictionarySonarGroupTargetingForEndpointScheduledTests?.TryGetValue(sonarGroupId, out var devicesAndTests) == true)
				{
					//
					// Need to return the same list each time for each device -- permits less overall memory usage
					//
					if (devicesAndTests != null)
					{
						// The key is the object type paired with the id, so a device id cannot
						// collide with a location or label id of the same value.
						devicesAndTests.TryGetValue(((byte)AvailableObjectType.EncryptedDeviceId, deviceId), out scheduledTests);
					}
				}
			}
			return scheduledTests;
		}

		public List<RealUser.GlimpseEndpointRunOnceTest> LookupEndpointScheduledTests(DateTime utcNow, int sonarGroupId, long deviceId, int locationId, FeederGeographyIpRange geographyIpRange, List<long> labelIds, int maxTestsRemaining)
		{
			//
			// Bail if we don't have a device -- we cannot match anything without a device
			//
			if (deviceId == 0L || _endpointScheduledTestStateDictionaryJob == null || _dictionarySonarGroupTargetingForEndpointScheduledTests == null || maxTestsRemaining <= 0)
			{
				// A zero device id, missing state or targeting dictionaries, or no test budget
				// returns null rather than an empty list.
				return null;
			}

			List<RealUser.GlimpseEndpointRunOnceTest> scheduledEndpointRunOnceTests = null;
			Dictionary<(byte, long), EndpointScheduledTestsTargeted> devicesAndTests = null;
			EndpointScheduledTestsTargeted scheduleByDevice = null;
			EndpointScheduledTestsTargeted scheduleByLocation = null;
			EndpointScheduledTestsTargeted scheduleByLabel = null;
			EndpointScheduledTestsTargeted scheduleByCity = null;
			EndpointScheduledTestsTargeted scheduleByState = null;
			EndpointScheduledTestsTargeted scheduleByCountry = null;
			EndpointScheduledTestsTargeted scheduleByContinent = null;

			EndpointScheduledTestsTargeted objectScheduleTarget = null;
			Dictionary<long, EndpointScheduledTestsTargeted> labelsTargeted = null;

			List<EndpointScheduledTestsTargeted> targetsArranged = new List<EndpointScheduledTestsTargeted>();

			// Without a geography range each geographic id is 0, and the lookups below then only
			// match targeting stored under id 0.
			int cityId = geographyIpRange?.CityId ?? 0;
			int stateId = geographyIpRange?.StateId ?? 0;
			int countryId = geographyIpRange?.CountryId ?? 0;
			int continentId = geographyIpRange?.ContinentId ?? 0;
			int iStartScheduledTargetByType;

			//
			// Quickly get the lists of Schedule Tests
			//
			lock (_lockEndpointScheduledTestsTargeting)
			{
				if (_dictionarySonarGroupTargetingForEndpointScheduledTests.TryGetValue(sonarGroupId, out devicesAndTests))
				{
					devicesAndTests.TryGetValue(((byte)AvailableObjectType.EncryptedDeviceId, deviceId), out scheduleByDevice);
					devicesAndTests.TryGetValue(((byte)AvailableObjectType.DeviceLocation, (long)locationId), out scheduleByLocation);
					devicesAndTests.TryGetValue(((byte)AvailableObjectType.NetAddressCityGlimpseWire, (long)cityId), out scheduleByCity);
					devicesAndTests.TryGetValue(((byte)AvailableObjectType.NetAddressStateGlimpseWire, (long)stateId), out scheduleByState);
					devicesAndTests.TryGetValue(((byte)AvailableObjectType.NetAddressCountryGlimpseWire, (long)countryId), out scheduleByCountry);
					devicesAndTests.TryGetValue(((byte)AvailableObjectType.Continent, (long)continentId), out scheduleByContinent);
					//
					// We need to see if there are any tests for the labels if we have a device (which we checked alalready),
					// so iterate through the incoming label IDs.
					//
					// NOTE: We will merge the sets during the lookup.
					//
					// NOTE: We won't check Datacenter anymore as it has always been problematic. It's too central to the overall
					// system as no-one fully understands it.
					//
					if (labelIds != null)
					{
						foreach (long labelId in labelIds)
						{
							scheduleByLabel = null;
							// The lookup is nested inside a check that the sonar group exists; if
							// it is missing, all schedules stay null and the loop below applies
							// nothing.
							if (devicesAndTests.TryGetValue(((byte)AvailableObjectType.DeviceLabel, labelId), out scheduleByLabel) == true)
							{
								if (labelsTargeted == null)
									labelsTargeted = new Dictionary<long, EndpointScheduledTestsTargeted>();
								labelsTargeted[labelId] = scheduleByLabel;
							}
						}
					}
					// Every matching label is merged into one combined target so the label type
					// takes a single slot in the order.
					if ((labelsTargeted?.Count ?? 0) != 0)
						scheduleByLabel = new EndpointScheduledTestsTargeted(labelsTargeted);
				}
				//
				// Then determine the ORDER that we will look at these.
				//
				iStartScheduledTargetByType = this._checkEndpointScheduledTestsByOrderIndex;
				// Move to the next one for the *NEXT* run.
				this._checkEndpointScheduledTestsByOrderIndex++;
				// The start index rotates by one on each call under the lock, so successive
				// callers begin at different target types and no one type always consumes the
				// budget first. With 7 types, a call starting at index 6 leaves 0 for the next.
				this._checkEndpointScheduledTestsByOrderIndex %= ScheduleOrderByTargetType.Count;
			}

			//
			// We're outside of the lock now as we have a copy of the lists we need
			//
			int scheduledTargetByTypeCount = ScheduleOrderByTargetType.Count;
			// Device and label cases do not set this key, so they pass whatever value an earlier
			// type in this call left, or 0.
			int iTargetLookupKey = 0;

			for (int iScheduledByTypeIndex = 0; iScheduledByTypeIndex < scheduledTargetByTypeCount; iScheduledByTypeIndex++)
			{
				//
				// Assign them in the proper order relative to precedence.
				//
				var scheduledByType = ScheduleOrderByTargetType[(iStartScheduledTargetByType + iScheduledByTypeIndex) % scheduledTargetByTypeCount];
				switch (scheduledByType)
				{
					case AvailableObjectType.EncryptedDeviceId:
						objectScheduleTarget = scheduleByDevice;
						break;

					case AvailableObjectType.DeviceLocation:
						objectScheduleTarget = scheduleByLocation;
						iTargetLookupKey = locationId;
						break;

					case AvailableObjectType.DeviceLabel:
						objectScheduleTarget = scheduleByLabel;
						break;

					case AvailableObjectType.NetAddressCityGlimpseWire:
						objectScheduleTarget = scheduleByCity;
						iTargetLookupKey = cityId;
						break;

					case AvailableObjectType.NetAddressStateGlimpseWire:
						objectScheduleTarget = scheduleByState;
						iTargetLookupKey = stateId;
						break;

					case AvailableObjectType.NetAddressCountryGlimpseWire:
						objectScheduleTarget = scheduleByCountry;
						iTargetLookupKey = countryId;
						break;

					case AvailableObjectType.Continent:
						objectScheduleTarget = scheduleByContinent;
						iTargetLookupKey = continentId;
						break;
				}
				// ApplyEndpointScheduledTests may create the result list and reduce
				// maxTestsRemaining through its ref arguments.
				if (objectScheduleTarget != null)
					ApplyEndpointScheduledTests(utcNow, deviceId, iTargetLookupKey, labelIds, objectScheduleTarget, ref scheduledEndpointRunOnceTests, ref maxTestsRemaining);

				// We can skip the rest if we have enough tests
				if (0 >= maxTestsRemaining)
					break;
			}
			return scheduledEndpointRunOnceTests;
		}

		private void UpdateLastFeedUtc(bool isDelta)
		{
			if (isDelta)
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		}
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			// The property and the persisted parameter are set together so they stay equal.
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

		/// <summary>
		///     Forces the cache of referring URL to Site Id to be erased.
		/// </summary>
		/// <param name="siteId">
		///     Site id as a numeric
		/// </param>
		private void ClearCacheForSite(int siteId)
		{
			lock (_lockCache)
			{
				if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out var oldUrls) == true)
				{
					// The reverse index is removed first, then each URL it listed is evicted from
					// the URL cache, all under the cache lock.
					_dictionarySiteToStoredUrls.Remove(siteId);
					foreach (string existingUrlToRemove in oldUrls)
					{
						_dictionaryUrlToSiteAndLastSeenTime.Remove(existingUrlToRemove);
					}
				}
			}
		}

		/// <summary>
		/// Re-calculates the billing statistics.
		/// </summary>
		private void UpdateBilling()
		{
			DateTime utcNow = DateTime.UtcNow;
			DateTime utcStartOfDay = utcNow.Date;
			DateTime utcEndOfDay = utcStartOfDay.AddDays(1);
			DateTime utcStartOfMonth = DateTimeUtility.TruncateToMonth(utcNow);
			DateTime utcEndOfMonth = utcStartOfMonth.AddMonths(1);
			DateTime utcStartOfYear = DateTimeUtility.TruncateToYear(utcNow);
			DateTime utcEndOfYear = utcStartOfYear.AddYears(1);


			Dictionary<int, int> dictSiteIdToPackageId = new Dictionary<int, int>();
			Dictionary<int, long> packageHardLimit = new Dictionary<int, long>();
			Dictionary<int, long> packageTotalCount = new Dictionary<int, long>();

			HashSet<int> hashSetPackageHardLimitReached = new HashSet<int>();
			HashSet<int> dailyPackagesWithHardLimit = new HashSet<int>();
			HashSet<int> monthlyPackagesWithHardLimit = new HashSet<int>();
			HashSet<int> yearlyPackagesWithHardLimit = new HashSet<int>();

			// Recalculation runs only when sites are loaded and either the UTC day has changed or
			// the configured interval has passed since the last run.
			if (CountDictionary > 0 && (utcNow.Date > _lastBillingCalculation.Date || utcNow >= _lastBillingCalculation.AddMinutes(BillingCalculationFrequencyMinutes)))
			{
				lock (_lockDictionary)
				{
					foreach (FeederGlimpseSite site in _dictionary.Values)
					{
						// Only packages with a hard limit are tracked; the limit uses the period
						// matching the pricing model.
						FeederGlimpseSitePackage package = site.GetPackage(utcNow, site.Division);
						if (package?.HasHardLimit == true)
						{
							dictSiteIdToPackageId[site.Id] = package.Id;
							switch (package.PricingModel)
							{
								case AvailableGlimpsePricingModel.Monthly:
									monthlyPackagesWithHardLimit.Add(site.Id);
									// Month is 1 to 12, so the array index is 0 to 11; December
									// reads index 11.
									packageHardLimit[package.Id] = package.MonthlyPageViews[utcNow.Month - 1];	// 12 for December
									break;

								default:
								// Any unrecognised pricing model is billed daily.
								case AvailableGlimpsePricingModel.Daily:
									dailyPackagesWithHardLimit.Add(site.Id);
									packageHardLimit[package.Id] = package.MaxPageViewsPerDay;
									break;

								case AvailableGlimpsePricingModel.Yearly:
									yearlyPackagesWithHardLimit.Add(site.Id);
									packageHardLimit[package.Id] = package.YearlyPageViews;
									break;
							}
						}
					}
				}
				DoQueryGlimpsePackageBilling(dailyPackagesWithHardLimit, utcStartOfDay, utcEndOfDay, dictSiteIdToPackageId, packageTotalCount);
				DoQueryGlimpsePackageBilling(monthlyPackagesWithHardLimit, utcStartOfMonth, utcEndOfMonth, dictSiteIdToPackageId, packageTotalCount);
				DoQueryGlimpsePackageBilling(yearlyPackagesWithHardLimit, utcStartOfYear, utcEndOfYear, dictSiteIdToPackageId, packageTotalCount);
				//
				// Now find out which sites have met their hard limit.
				//
				foreach (var myCountKVP in packageTotalCount)
				{
					if (packageHardLimit.TryGetValue(myCountKVP.Key, out var hardLimitFloor) == true)
					{
						// A package is flagged only when its count exceeds the limit; a count
						// equal to the limit is not flagged.
						if (myCountKVP.Value > hardLimitFloor)
						{
							hashSetPackageHardLimitReached.Add(myCountKVP.Key);
						}
					}
				}

				// The set counts as changed if its size differs or any new id is absent from the
				// old set; equal sizes and equal members mean no change.
				bool hashSetChanged = !((PackagesWithHardLimitReached?.Count ?? 0) == hashSetPackageHardLimitReached.Count);
				if (!hashSetChanged && 0 < hashSetPackageHardLimitReached.Count)
				{
					hashSetChanged = false;
					foreach (int id in hashSetPackageHardLimitReached)
					{
						if (!PackagesWithHardLimitReached.Contains(id))
						{
							hashSetChanged = true;
							break;
						}
					}
				}
				// The whole set is replaced by a new instance rather than edited in place.
				PackagesWithHardLimitReached = hashSetPackageHardLimitReached;
				_lastBillingCalculation = utcNow;
				//
				// Re-hydrate the objects as needed
				//
				foreach (FeederGlimpseSite site in _list)
				{
					// Every site with a package is updated, so a package no longer over its limit
					// is cleared as well as new ones flagged.
					if (site.PackageId != 0)
						site.Package?.SetHasHardLimitBeenReached(PackagesWithHardLimitReached.Contains(site.PackageId));
				}
				// Full feeds are forced only when the flagged packages changed, so unchanged
				// billing triggers nothing.
				if (hashSetChanged)
				{
					//
					// Force a ClientJob to go ahead and run.
					//
					FeederClientJob.Instance?.ForceFullFeed(false);
					//
					// If we are a delta feed, then also force a full on our site too.
					//
					if (CurrentIsDelta)
						this.ForceFullFeed(false);
				}
			}
		}
	}
}
