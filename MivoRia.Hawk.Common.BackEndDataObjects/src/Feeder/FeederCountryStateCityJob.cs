/*
 * Keeps an in-memory set of country-state-city records that is filled from the CountryStateCity
 * table or read back from a compressed feed file. When this job writes, the records are saved to
 * that file and handed to FeederMachineJob for distribution. After a full database reload or a
 * file read, UpdateCountryStateCitiesByKeyDictionary builds every secondary index outside the lock
 * and swaps them in under _lockDictionary. The indexes cover country, state and upper-cased name;
 * country and raw name; geography-city id; inactive-to-active id remapping; and a 2-degree
 * location grid. Find, FindIdToUse and FindClosestCityTo read those indexes, so a rebuild replaces
 * them whole rather than editing them in place. Init creates the single instance per process.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public class FeederCountryStateCityJob : DictionaryFeederJob<int, FeederCountryStateCity>
	{
		public const string ClassName = "FeederCountryStateCityJob";
		private const string FeederFileName = "feeder_country_state_city.dat.gz";
		/// <summary>
		/// Cities in these two countries are keyed only with their state id; cities in other
		/// countries can also get a state-less key (see UpdateCountryStateCitiesByKeyDictionary).
		/// </summary>
		private const short CountryId_Canada = 38;
		private const short CountryId_USA = 224;
		/// <summary>
		/// Floor for index capacities. Each index is sized max(floor, 1 + 2 * previous count), so a
		/// previous count of 1,000 gives 2,001 slots.
		/// </summary>
		private const int DictionaryCapacityMin = 17;
		private const int DictionaryCapacityMinOldToNew = 10001;
		private const double EarthRadiusKms = 6376.5;
		/// <summary>
		/// A 2-degree grid cell spans about 222 km of latitude. With these values the search
		/// reaches ceil(150 / 222) = 1 cell of latitude and ceil(150 / 170) = 1 cell of longitude,
		/// so FindClosestCityTo looks at a 3 by 3 block of cells.
		/// </summary>
		private const int FindNearestCityMaxSearchDistanceKm = 150;
		private const int FindNearestCityApproximateLatitudeSizeKm = 222;
		private const int FindNearestCitySearchApproximateLongitudeSizeKm = 170;

		private static FeederCountryStateCityJob _instance;
		private static object _lockObject = new object();
		/// <summary>
		/// Set by DoWorkWritingQuery after a full reload and read by DoWorkWriting to decide
		/// whether the indexes must be rebuilt.
		/// </summary>
		private bool _hasNewDataToWrite = false;

		// Lookups
		bool _loadInternationalCountryCityKeys;
		FeederCountryStateJob _feederCountryStateJob;
		FeederMachineJob _feederMachineJob;
		/// <summary>
		/// Filled only for inactive cities whose adapted country, state and name key matches an
		/// active city.
		/// </summary>
		Dictionary<int, int> _dictionaryOldToNewId;  // pair: old=>new cityId
		Dictionary<string, FeederCountryStateCity> _dictionaryCountryStateCitiesByKey;
		Dictionary<ValueTuple<int, string>, FeederCountryStateCity> _dictionaryCountryStateCitiesByCountryAndName;
		Dictionary<int, FeederCountryStateCity> _dictionaryGeographyCityToCity;
		/// <summary>
		/// Grid buckets keyed by (round(lat / 2), round(lon / 2)); only cities with both
		/// coordinates are placed here.
		/// </summary>
		Dictionary<ValueTuple<int, int>, List<FeederCountryStateCity>> _dictionaryApproximateLocationToCities;

		public static FeederCountryStateCityJob Instance
		{
			get { return _instance; }
		}

		public bool LoadInternationalCountryCityKeys
		{
			get { return _loadInternationalCountryCityKeys; }
			set { _loadInternationalCountryCityKeys = value; }
		}

		public override string MonitorName
		{
			get { return "country-state-city"; }
		}

		public override string MonitorDescription
		{
			get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
				" via the parameter 'id', provided that the process is not a feeder process.\n" +
				"Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name'," +
				" provided the class type possesses an 'IName' interface.\n" +
				"Use the format parameter 'fmt' to return the matched results in another format besides HTML," +
				" such as: json, csv, binary, binarygzip",
				nameof(CountryStateCity)); }
		}

		protected FeederCountryStateCityJob(bool useConnection, bool useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			IsCompressed = true;
			RunFrequencySec = 8 * 60 * 60;	// 8 hours
		}

		public static FeederCountryStateCityJob Init(bool useConnection)
		{
			return Init(useConnection, false);
		}

		/// <summary>
		/// Creates the single instance and registers it for monitor queries. A second call throws
		/// SingletonAlreadyInitializedException instead of returning the existing instance.
		/// </summary>
		public static FeederCountryStateCityJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			lock (_lockObject)
			{
				if (_instance == null)
				{
					_instance = new FeederCountryStateCityJob(useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			return _instance;
		}

		/// <summary>
		/// Returns null when countryId is not positive or the name is null or empty; otherwise 38,
		/// 5 and "Toronto" give "38,5,TORONTO". Upper-casing makes lookups by this key
		/// case-insensitive.
		/// </summary>
		public static string GetLookupKey(short countryId, int stateId, string cityName)
		{
			string lookupKey = null;

			if (countryId > 0 && !string.IsNullOrEmpty(cityName))
			{
				lookupKey = string.Format("{0},{1},{2}", countryId, stateId, cityName.ToUpperInvariant());
			}

			return lookupKey;
		}

		/// <summary>
		/// Reads Latitude.Value and Longitude.Value directly, so callers pass only cities that have
		/// both coordinates.
		/// </summary>
		public static ValueTuple<int, int> GetApproximateLocationKey(FeederCountryStateCity countryStateCity)
		{
			return GetApproximateLocationKey(countryStateCity.Latitude.Value, countryStateCity.Longitude.Value);
		}

		/// <summary>
		/// Maps a point to its 2-degree cell, so 45.3, -75.7 becomes (23, -38). Math.Round sends
		/// midpoints to the even integer: 3.0 / 2 = 1.5 gives 2, and 5.0 / 2 = 2.5 also gives 2.
		/// Longitude cells run from -90 to 90.
		/// </summary>
		private static ValueTuple<int, int> GetApproximateLocationKey(float latitude, float longitude)
		{
			return new ValueTuple<int, int>((int)Math.Round(latitude / 2f), (int)Math.Round(longitude / 2f));
		}

		/// <summary>
		/// A city without coordinates gets float.MaxValue, so it never beats a city that has them.
		/// </summary>
		public static float GetDistance(FeederCountryStateCity city, float lat2, float long2)
		{
			if (!city.HasLatitudeAndLongitude)
			{
				return float.MaxValue;
			}

			return GetDistance(city.Latitude.Value, city.Longitude.Value, lat2, long2);
		}

		/// <summary>
		/// Haversine great-circle distance in kilometres on a sphere of radius 6376.5 km. Two
		/// points one degree of latitude apart on one meridian come out about 111.3 km apart.
		/// </summary>
		public static float GetDistance(float lat1, float long1, float lat2, float long2)
		{
			double r = 6376.5;
			double lat1rad = lat1 * (Math.PI / 180);
			double long1rad = long1 * (Math.PI / 180);
			double lat2rad = lat2 * (Math.PI / 180);
			double long2rad = long2 * (Math.PI / 180);

			double dlong = long2rad - long1rad;
			double dlat = lat2rad - lat1rad;
			double haversine = Math.Pow(Math.Sin(dlat / 2d), 2d) + ((Math.Cos(lat1rad) * Math.Cos(lat2rad)) * Math.Pow(Math.Sin(dlong / 2d), 2d));
			double centralAngle = 2 * Math.Atan2(Math.Sqrt(haversine), Math.Sqrt(1d - haversine));
			double dist = r * centralAngle;

			return (float)dist;
		}

		/// <summary>
		/// Static form of FindIdToUse; before Init has run, the id is returned unchanged.
		/// </summary>
		public static int AdaptId(int id)
		{
			return _instance?.FindIdToUse(id) ?? id;
		}

		/// <summary>
		/// Rebuilds the lookup indexes right after the base dictionary is replaced, so Find and the
		/// other lookups see the test data.
		/// </summary>
		public override void SetDictionaryForUnitTest(Dictionary<int, FeederCountryStateCity> dictionary)
		{
			base.SetDictionaryForUnitTest(dictionary);

			UpdateCountryStateCitiesByKeyDictionary();
		}

		protected override void Initialize()
		{
			_feederCountryStateJob = FeederCountryStateJob.Instance;
			_feederMachineJob = FeederMachineJob.Instance;
			base.Initialize();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new BaseFileHeader(FeederCountryStateCity.CurrentVersionValue);
		}

		/// <summary>
		/// Stops before writing when MachineJobUtility.ValidateFeederJob rejects the job. The file
		/// is sent to servers only after a successful write. The indexes are rebuilt only when this
		/// process keeps the dictionary and the write included a full reload.
		/// </summary>
		protected override bool DoWorkWriting()
		{
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
			{
				return false;
			}

			// Cleared before the base write so a value left from an earlier run cannot trigger a
			// rebuild.
			_hasNewDataToWrite = false;

			bool returnValue = base.DoWorkWriting();

			if (returnValue && _feederMachineJob != null)
			{
				_feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
					FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
					| FeederMachineJob.SendToMachineFlags.LogServersRealUser
					| FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
			}

			if (returnValue && _hasNewDataToWrite && UseConnectionWithDictionary)
			{
				UpdateCountryStateCitiesByKeyDictionary();
			}

			return returnValue;
		}

		/// <summary>
		/// Reloads every city when the schedule calls for a full feed, when the dictionary is kept
		/// but empty, or when a count probe finds rows created after MaxChangeDateUtc.
		/// MaxChangeDateUtc then becomes the newest CreateDate seen, which the next run's probe
		/// compares against.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			LoggerTimer LoggerTimer = new LoggerTimer(Log);
			FeederCountryStateCity countryStateCity;
			IHawkDataContext hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

			IQueryable<CountryStateCity> cities = hawkDataContext.CountryStateCity;

			bool isTimeToDoFullFeed = IsTimeToDoFullFeed() || (UseConnectionWithDictionary && CountDictionary == 0);

			DateTime dateTimeMax = DateTime.MinValue;

			if (!isTimeToDoFullFeed)
			{
				// The probe is skipped while no change date has been recorded.
				if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
				{
					IQueryable<CountryStateCity> enumerableNewer =
							cities.Where(newer => (newer.CreateDate > MaxChangeDateUtc));
					isTimeToDoFullFeed = enumerableNewer.Count() > 0;
				}
			}

			if (isTimeToDoFullFeed)
			{
				IQueryable<CountryStateCity> stateCities = cities.Select(city => city);
				foreach (var city in stateCities)
				{
					if (city.CreateDate > dateTimeMax)
					{
						dateTimeMax = city.CreateDate;
					}

					countryStateCity = new FeederCountryStateCity(city);
					Add(countryStateCity);
				}

				MaxChangeDateUtc = dateTimeMax;
				LoggerTimer.Counter = CountList;
				_hasNewDataToWrite = true;
			}

			LoggerTimer.Stop();
		}

		/// <summary>
		/// After the file is read successfully, the indexes are rebuilt from the loaded dictionary.
		/// </summary>
		protected override bool DoWorkReading()
		{
			bool returnValue = base.DoWorkReading();
			if (returnValue)
			{
				UpdateCountryStateCitiesByKeyDictionary();
			}

			return returnValue;
		}

		protected override object GetMonitorItem(long id)
		{
			return this[(int)id];
		}

		protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter(256);	// seed it with extra capacity

			lock (_lockDictionary)
			{
				writer.TableKeyValueRecord("Count-Dictionary (by Country, State and City-Name)", (_dictionaryCountryStateCitiesByKey?.Count ?? 0).ToString("n0"));
				writer.TableKeyValueRecord("Count-Dictionary (Old to New-ID)", (_dictionaryOldToNewId?.Count ?? 0).ToString("n0"));
			}

			return writer.ToString();
		}

		/// <summary>
		/// Looks up by the upper-cased country, state and name key. Unless doAdaptId is false, the
		/// state id first goes through FeederCountryStateJob.AdaptId. Returns null for an invalid
		/// key, an unknown city, or before the indexes are first built.
		/// </summary>
		public FeederCountryStateCity Find(short countryId, int stateId, string cityName, bool doAdaptId = true)
		{
			FeederCountryStateCity countryStateCity = null;
			string lookupKey = GetLookupKey(countryId, doAdaptId ? FeederCountryStateJob.AdaptId(stateId) : stateId, cityName);	// LookupKey has to be upper-cased
			if (lookupKey != null)
			{
				lock (_lockDictionary)
				{
					_dictionaryCountryStateCitiesByKey?.TryGetValue(lookupKey, out countryStateCity);
				}
			}

			return countryStateCity;
		}

		/// <summary>
		/// Matches the name exactly as given, with case-sensitive ordinal comparison, against
		/// active cities only. When several cities share a country and name, this returns the one
		/// chosen by the tie rule in UpdateCountryStateCitiesByKeyDictionary.
		/// </summary>
		public FeederCountryStateCity Find(short countryId, string cityName)
		{
			FeederCountryStateCity countryStateCity = null;
			lock (_lockDictionary)
			{
				_dictionaryCountryStateCitiesByCountryAndName?.TryGetValue(new ValueTuple<int, string>(countryId, cityName), out countryStateCity);
			}

			return countryStateCity;
		}

		/// <summary>
		/// Returns the id of the active city that replaced an inactive one. Returns the given id
		/// when it is not positive, has no mapping, or the index is not yet built.
		/// </summary>
		public int FindIdToUse(int countryStateCityId)
		{
			int idToUse = countryStateCityId;
			int newId = 0;

			if (countryStateCityId > 0)
			{
				lock (_lockDictionary)
				{
					if (_dictionaryOldToNewId?.TryGetValue(countryStateCityId, out newId) ?? false)
					{
						idToUse = newId;
					}
				}
			}

			return idToUse;
		}

		/// <summary>
		/// Returns null when no active city carries that geography-city id.
		/// </summary>
		public FeederCountryStateCity GetCityIdFromGeographyCity(int geographyCityId)
		{
			_dictionaryGeographyCityToCity.TryGetValue(geographyCityId, out var result);

			return result;
		}

		public FeederCountryStateCity FindClosestCityTo(float latitude, float longitude)
		{
			return FindClosestCityTo(latitude, longitude, out int totalCitiesToSearch, out int countComputeDistance);
		}

		/// <summary>
		/// Copies the grid reference under the lock and searches it without the lock, which works
		/// because rebuilds replace the grid rather than change it. Returns null for coordinates
		/// out of range or an empty grid; otherwise returns the nearest city in the 3 by 3 cells
		/// around the point, with no cap on its distance. totalCitiesToSearch reports occupied
		/// cells, and countComputeDistance reports distances computed.
		/// </summary>
		public FeederCountryStateCity FindClosestCityTo(
			float latitude, float longitude,
			out int totalCitiesToSearch,
			out int countComputeDistance)
		{
			Dictionary<ValueTuple<int, int>, List<FeederCountryStateCity>> dictionaryApproximateLocationToCities;
			int totalCountries;
			lock (_lockDictionary)
			{
				dictionaryApproximateLocationToCities = _dictionaryApproximateLocationToCities;
				totalCountries = _dictionaryApproximateLocationToCities?.Count ?? 0;
			}

			totalCitiesToSearch = totalCountries;
			countComputeDistance = 0;

			if (latitude < -90 || latitude > 90
				|| longitude < -180 || longitude > 180)
			{
				return null;
			}

			if (totalCountries == 0)
			{
				return null;
			}

			double closestDistanceFound = double.MaxValue;
			FeederCountryStateCity cityFound = null;
			var findLocationStart = GetApproximateLocationKey(latitude, longitude);
			int apprximateLatitudeSearchNumOfLocationsAway = (int)Math.Ceiling((double)FindNearestCityMaxSearchDistanceKm / (double)FindNearestCityApproximateLatitudeSizeKm);
			int apprximateLongitudeSearchNumOfLocationsAway = (int)Math.Ceiling((double)FindNearestCityMaxSearchDistanceKm / (double)FindNearestCitySearchApproximateLongitudeSizeKm);
			ValueTuple<int, int> currentGridBeingSearched;

			for (int apprximateLatitudeCount = -apprximateLatitudeSearchNumOfLocationsAway; apprximateLatitudeCount <= apprximateLatitudeSearchNumOfLocationsAway; apprximateLatitudeCount++)
			{
				for (int apprximateLongitudeCount = -apprximateLongitudeSearchNumOfLocationsAway; apprximateLongitudeCount <= apprximateLongitudeSearchNumOfLocationsAway; apprximateLongitudeCount++)
				{
					// Longitude cells run from -90 to 90, so a cell past either end wraps across
					// the antimeridian: 91 becomes -89. Latitude cells are not wrapped.
					currentGridBeingSearched = new ValueTuple<int, int>(
						findLocationStart.Item1 + apprximateLatitudeCount,
						findLocationStart.Item2 + apprximateLongitudeCount);

					//Handle Gridd Wrapping if out of range
					if (currentGridBeingSearched.Item2 > 90)
					{
						currentGridBeingSearched.Item2 = currentGridBeingSearched.Item2 - 180;
					}
					if (currentGridBeingSearched.Item2 < -90)
					{
						currentGridBeingSearched.Item2 = currentGridBeingSearched.Item2 + 180;
					}

					double distanceFound;
					FeederCountryStateCity cityFoundInCurrentGrid;
					int countComputeTotalDistanceInCurrentGrid;

					//Now let's search values in the current gridd
					bool isLocationInsideGridd = IsLocationInsideGridItem(dictionaryApproximateLocationToCities, currentGridBeingSearched, latitude, longitude, out distanceFound, out cityFoundInCurrentGrid, out countComputeTotalDistanceInCurrentGrid);
					// Strict less-than keeps the first city found when distances are equal, in
					// scan order from low to high cells.
					if ((isLocationInsideGridd) && (distanceFound < closestDistanceFound))
					{
						closestDistanceFound = distanceFound;
						cityFound = cityFoundInCurrentGrid;
					}

					//include # of distance grid search in this current grid  into total 
					countComputeDistance = countComputeDistance + countComputeTotalDistanceInCurrentGrid;
				}
			}

			return cityFound;
		}

		/// <summary>
		/// Returns false when the cell has no entry. Otherwise computes the distance to each city
		/// in the cell and returns the nearest one, its distance and the number of computations.
		/// </summary>
		private bool IsLocationInsideGridItem(Dictionary<ValueTuple<int, int>, List<FeederCountryStateCity>> dictionaryApproximateLocationToCities, ValueTuple<int, int> findLocationStart, float latitude, float longitude, out double closestDistanceFound, out FeederCountryStateCity cityFound, out int countComputeDistance)
		{
			closestDistanceFound = double.MaxValue;
			cityFound = null;
			countComputeDistance = 0;

			if (!dictionaryApproximateLocationToCities.TryGetValue(findLocationStart, out var citiesList))
			{
				return false;
			}

			foreach (var city in citiesList)
			{
				double distance = GetDistance(city, latitude, longitude);
				countComputeDistance = countComputeDistance + 1;
				if (distance < closestDistanceFound)
				{
					closestDistanceFound = distance;
					cityFound = city;
				}
			}

			return cityFound != null;
		}

		/// <summary>
		/// Takes the dictionary reference and the previous index sizes under the lock, builds fresh
		/// indexes outside it, then publishes all five together under the lock.
		/// </summary>
		public void UpdateCountryStateCitiesByKeyDictionary()
		{
			LoggerTimer LoggerTimer = new LoggerTimer(Log);
			Dictionary<int, FeederCountryStateCity> dictionary;
			int countDictionary, countDictionaryOldToNewId, countDictionaryCityName, countDictionaryGeographyCityToCity;
			lock (_lockDictionary)
			{
				dictionary = _dictionary;
				countDictionary = dictionary?.Count ?? 0;
				countDictionaryOldToNewId = _dictionaryOldToNewId?.Count ?? 0;
				countDictionaryCityName = _dictionaryCountryStateCitiesByCountryAndName?.Count() ?? 0;
				countDictionaryGeographyCityToCity = _dictionaryGeographyCityToCity?.Count ?? 0;
			}
			Dictionary<int, int> dictionaryOldToNewId =
				new Dictionary<int, int>(Math.Max(DictionaryCapacityMinOldToNew, 1 + 2 * countDictionaryOldToNewId));
			Dictionary<string, FeederCountryStateCity> dictionaryCountryStateCitiesByKey =
				new Dictionary<string, FeederCountryStateCity>(Math.Max(DictionaryCapacityMin, 1 + 2 * countDictionary));
			Dictionary<ValueTuple<int, string>, FeederCountryStateCity> dictionaryCountryStateCitiesByCountryAndName =
				new Dictionary<ValueTuple<int, string>, FeederCountryStateCity>(Math.Max(DictionaryCapacityMin, 1 + 2 * countDictionaryCityName));
			Dictionary<int, FeederCountryStateCity> dictionaryGeographyCityToCity =
				new Dictionary<int, FeederCountryStateCity>(Math.Max(DictionaryCapacityMin, countDictionaryGeographyCityToCity));
			Dictionary<ValueTuple<int, int>, List<FeederCountryStateCity>> dictionaryApproximateLocationToCities = new Dictionary<ValueTuple<int, int>, List<FeederCountryStateCity>>();

			FeederCountryStateCity city;
			string lookupKey, cityName;
			short countryId;
			int stateIdAdapted;
			// first add all the new ones
			List<FeederCountryStateCity> listOfOldCities = new List<FeederCountryStateCity>();
			// Active cities are indexed first so that the inactive ones collected along the way
			// can be mapped to them afterwards.
			if (countDictionary > 0)
			{
				foreach (var kvp in dictionary)
				{
					city = kvp.Value;
					if (city.IsActive)
					{
						countryId = city.CountryId;
						cityName = city.Name;
						lookupKey = GetLookupKey(countryId, city.StateId, cityName);
						if (lookupKey != null)
						{
							// A later active city with the same key overwrites an earlier one.
							dictionaryCountryStateCitiesByKey[lookupKey] = city;

							// special logic: international cities (other than USA and Canada) should also be looked up without stateId
							if (_loadInternationalCountryCityKeys && countryId != CountryId_Canada && countryId != CountryId_USA)
							{
								// The state-less key can likewise be overwritten by a later city
								// with the same country and name in another state.
								lookupKey = GetLookupKey(countryId, 0, cityName);
								dictionaryCountryStateCitiesByKey[lookupKey] = city;
							}
						}

						// cities by approximate-location
						if (city.HasLatitudeAndLongitude)
						{
							var locationKey = GetApproximateLocationKey(city);
							if (!dictionaryApproximateLocationToCities.TryGetValue(locationKey, out var citiesInThisLocation))
							{
								citiesInThisLocation = new List<FeederCountryStateCity>();
								dictionaryApproximateLocationToCities[locationKey] = citiesInThisLocation;
							}
							citiesInThisLocation.Add(city);
						}

						// cities by country-and-name
						var byCountryAndName = new ValueTuple<int, string>(countryId, cityName);
						if (dictionaryCountryStateCitiesByCountryAndName.TryGetValue(byCountryAndName, out var existing))
						{
							// on a tie in geography-city presence, prefer lesser id
							var comparison = (existing.GeographyCityId > 0).CompareTo(city.GeographyCityId > 0);
							// The current city replaces the stored one when only it has a
							// geography-city id (false.CompareTo(true) is -1), or when both agree
							// on that and its id is lower. For example, ids 40 and 25, both
							// without geography ids, keep 25.
							if (comparison == -1
								|| (comparison == 0 && city.Id < existing.Id))
							{
								dictionaryCountryStateCitiesByCountryAndName[byCountryAndName] = city;
							}
						}
						else
						{
							dictionaryCountryStateCitiesByCountryAndName[byCountryAndName] = city;
						}

						// cities by GeographyCityId
						if (city.GeographyCityId > 0)
						{
							dictionaryGeographyCityToCity[city.GeographyCityId] = city;
						}
					}
					else
					{
						// track these as we go through, after all new ones have been added
						listOfOldCities.Add(city);
					}
				}

				// then add the old ones remapped to the new ones
				if (listOfOldCities.Count > 0)
				{
					FeederCountryStateCity newCity;
					foreach (var oldCity in listOfOldCities)
					{
						countryId = oldCity.CountryId;
						cityName = oldCity.Name;
						// The old city's state id is adapted first, so an old city filed under a
						// replaced state can still match an active city's key.
						stateIdAdapted = FeederCountryStateJob.AdaptId(oldCity.StateId);
						lookupKey = GetLookupKey(countryId, stateIdAdapted, cityName);
						if ((lookupKey != null)
							 && dictionaryCountryStateCitiesByKey.TryGetValue(lookupKey, out newCity)
							 && newCity.IsActive)
						{
							// An old city whose key matches nothing active gets no mapping, so
							// FindIdToUse returns its own id.
							dictionaryOldToNewId[oldCity.Id] = newCity.Id;
						}
					}
				}

				LoggerTimer.Counter = countDictionary;
			}

			lock (_lockDictionary)
			{
				// All five references are swapped in one locked block, so locked readers never mix
				// indexes from two rebuilds.
				_dictionaryCountryStateCitiesByKey = dictionaryCountryStateCitiesByKey;
				_dictionaryOldToNewId = dictionaryOldToNewId;
				_dictionaryCountryStateCitiesByCountryAndName = dictionaryCountryStateCitiesByCountryAndName;
				_dictionaryGeographyCityToCity = dictionaryGeographyCityToCity;
				_dictionaryApproximateLocationToCities = dictionaryApproximateLocationToCities;
			}

			LoggerTimer.Stop();
		}
	}
}
