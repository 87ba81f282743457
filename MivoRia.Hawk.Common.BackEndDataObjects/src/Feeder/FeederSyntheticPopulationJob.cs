/*
 * Loads active synthetic-population records from the database, writes them to a compressed feeder
 * file and sends that file to several server groups; processes without a connection read the file
 * into the inherited dictionary instead. When UseConnection is false, the job also keeps an
 * in-memory cache that maps IP-address strings to population ids, reloads it from a cache file at
 * Initialize and saves it from DoWork at most every 300 seconds. DoWorkReading raises a
 * synchronization flag that GetSiblingPopulations consumes, and it clears the WebPageTest metadata
 * cache. Init must create the singleton before Instance returns anything but null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public class FeederSyntheticPopulationJob : DictionaryFeederJob<Int16, FeederSyntheticPopulation>
	{

		#region Nested Types

		/// <summary>
		/// One cache entry: the IP string it was resolved for (Name, also used as Key), the
		/// population id found and the UTC time of that lookup.
		/// </summary>
		internal class MostRecentlyUsedData : IBinaryReaderWriter, IKey, IMonitorHeaderContentFooter
		{

			#region Private Fields

			private DateTime _createTimeUtc;
			private string _name;
			private Int16 _syntheticPopulationId;

			#endregion

			#region Public Properties

			public DateTime CreateTimeUtc
			{
				get => _createTimeUtc;

				set => _createTimeUtc = value;
			}

			public string Name
			{
				get => _name;

				set => _name = value;
			}

			public Int16 SyntheticPopulationId
			{
				get => _syntheticPopulationId;

				set => _syntheticPopulationId = value;
			}

			#endregion


			#region IKey Properties

			public Object Key
			{
				get { return _name; }
			}

			#endregion


			#region Constructors

			public MostRecentlyUsedData()
			{
			}


			public MostRecentlyUsedData(string name, Int16 syntheticPopulationId, DateTime createTimeUtc)
			{
				_name = name;
				_syntheticPopulationId = syntheticPopulationId;
				_createTimeUtc = createTimeUtc;
			}

			#endregion


			#region IBinaryWriter Methods

			/// <summary>
			/// Writes the name, the 16-bit id, the time and an end-of-record marker; Read consumes
			/// the same fields in the same order, so the two methods and the file version must
			/// change together.
			/// </summary>
			public void Write(BinaryWriter writer)
			{
				BinaryFileUtility.WriteVarString1(writer, _name);
				writer.Write(_syntheticPopulationId);
				BinaryFileUtility.WriteDateTime(writer, _createTimeUtc);
				BinaryFileUtility.WriteEndOfRecord(writer);
			}

			#endregion


			#region IBinaryReader Methods

			public void Read(BinaryReader reader)
			{
				BinaryFileUtility.ReadVarString1(reader, ref _name);
				_syntheticPopulationId = reader.ReadInt16();
				BinaryFileUtility.ReadDateTime(reader, ref _createTimeUtc);
				BinaryFileUtility.ReadEndOfRecord(reader);
			}

			#endregion

			#region IMonitorHeaderContentFooter Methods

			public string GetMonitorHeader(MonitorFormat format)
			{
				return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
			}


			/// <summary>
			/// Renders the three fields as key/value table rows; the table is opened by the header
			/// from MonitorQuerySingleton and closed by GetMonitorFooter.
			/// </summary>
			public string GetMonitorContent(MonitorFormat format)
			{
				HtmlWriter mc = new HtmlWriter();

				mc.TableKeyValueRecord("Name", _name);
				mc.TableKeyValueRecord("Synthetic-Population-ID", _syntheticPopulationId);
				mc.TableKeyValueRecord("Create-Time (UTC)", DateTimeUtility.GetString(_createTimeUtc, DateTimeUtility.Format.YMD_T_HMS_m_Z));

				return mc.ToString();
			}


			public string GetMonitorFooter(MonitorFormat format)
			{
				return HtmlUtility.TableEnd();
			}

			#endregion
		}

		#endregion


		#region Public Constants

		public const string ClassName = "FeederSyntheticPopulationJob";

		/// <summary>
		/// Property names used in each population object built by GetWebPageTestMetadata.
		/// </summary>
		public const string JsonKeyId = "Id";
		public const string JsonKeySchedulers = "Schedulers";
		public const string JsonKeyLoggers = "Loggers";
		public const string JsonKeyCaptures = "Captures";

		#endregion

		#region Private Constants

		/// <summary>
		/// Monitor query parameter that selects one MRU cache entry by its position in the
		/// insertion-ordered list.
		/// </summary>
		private const string MonitorParameterMostRecentlyUsedIndex = "mruindex";

		private const string FeederFileName = "feeder_synthetic_population.dat.gz";

		/// <summary>
		/// Passed to BinaryFile.ReadWrite both when loading and when saving the MRU cache file.
		/// </summary>
		private const byte MostRecentlyUsedDataFileVersion = 1;
		private const string MostRecentlyUsedDataFileName = "feeder_synthetic_population_mru_ip_address_cache.dat.gz";

		private const string ParameterMostRecentlyUsedMaxCacheSize = "SyntheticPopulationMostRecentlyUsedMaxCacheSize";
		private const string ParameterMostRecentlyUsedMaxCacheSizeDescription = "Specifies the max-# of most-recently used Ip-Address-to-Synthetic-Population-Id values to cache in memory.";
		private static readonly ConfigParameterIntegerLimits ParameterMostRecentlyUsedMaxCacheSizeLimits = new ConfigParameterIntegerLimits(1000, 10, 10000);

		private const string ParameterMostRecentlyUsedMaxAgeSec = "SyntheticPopulationMostRecentlyUsedMaxAgeSec";
		private const string ParameterMostRecentlyUsedMaxAgeSecDescription = "Specifies the max-# of seconds for using most-recently used Ip-Address-to-Synthetic-Population-Id values.";
		private static readonly ConfigParameterIntegerLimits ParameterMostRecentlyUsedMaxAgeSecLimits = new ConfigParameterIntegerLimits(3600, 900, 24 * 3600);

		#endregion


		#region Private Fields

		private static FeederSyntheticPopulationJob _instance;
		private static object _lockSyntheticPopulation = new object();
		/// <summary>
		/// Updated by the OnSetValue handlers from AddParameters; the age is copied into a TimeSpan
		/// by the constructor, while the cache size is read again on every insertion.
		/// </summary>
		private static int _maxMostRecentlyUsedAgeSec = ParameterMostRecentlyUsedMaxAgeSecLimits.DefaultInt;
		private static int _maxMostRecentlyUsedCacheSize = ParameterMostRecentlyUsedMaxCacheSizeLimits.DefaultInt;

		/// <summary>
		/// Set under _lockSyntheticPopulation by DoWorkReading and read-and-cleared under the same
		/// lock by GetSiblingPopulations.
		/// </summary>
		private bool _hasNewDataForSynchronization = false;
		/// <summary>
		/// MinValue means the MRU cache has not been saved yet, so the first DoWork without a
		/// connection saves it at once.
		/// </summary>
		private DateTime _lastWriteToDiskUtc = DateTime.MinValue;
		/// <summary>
		/// The dictionary indexes the same entries the list holds; the list keeps insertion order
		/// (oldest first) for eviction and for the mruindex query, and both are only touched under
		/// _lockDictionary.
		/// </summary>
		private Dictionary<string, MostRecentlyUsedData> _dictionaryMostRecentlyUsedIPAddresses;

		/// <summary>
		/// Refreshed only when UseConnection is true; each refresh builds a new set and publishes
		/// it through SetAllPopulationIds.
		/// </summary>
		private HashSet<Int16> _setAllPopulationIds;

		private FeederMachineJob _feederMachineJob;
		private object _lockMostRecentlyUsedIPAddresses = new object();
		private List<MostRecentlyUsedData> _listMostRecentlyUsedIPAddresses;
		private TimeSpan _spanMostRecentlyUsedIPAddressesMaxAgeSec;

		/// <summary>
		/// Last WebPageTest metadata result and a copy of the id set it was built for; both are
		/// dropped by DoWorkReading when new data arrives.
		/// </summary>
		private JsonObject _wptPopulationMetadataCache;
		private HashSet<Int16> _wptUniquePopulationsCache;
		private object _lockAllSyntheticPopulationIds = new object();

		#endregion


		#region Public Properties

		public static FeederSyntheticPopulationJob Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Exposes the lock that also guards Init and the synchronization flag.
		/// </summary>
		public static object LockSyntheticPopulation
		{
			get { return _lockSyntheticPopulation; }
		}

		public int CountMostRecentlyUsedIPAddresses
		{
			get
			{
				// Reads under _lockDictionary, the same lock that guards every change to the MRU
				// list; the count is 0 when the list was never created because UseConnection is
				// true.
				lock (_lockDictionary)
				{
					return null != _listMostRecentlyUsedIPAddresses ? _listMostRecentlyUsedIPAddresses.Count : 0;
				}
			}
		}

		public bool HasNewDataForSynchronization
		{
			get => _hasNewDataForSynchronization;

			set => _hasNewDataForSynchronization = value;
		}

		public HashSet<Int16> SetAllPopulationIds
		{
			get
			{
				lock (_lockAllSyntheticPopulationIds)
				{
					return _setAllPopulationIds;
				}
			}
			private set
			{
				lock (_lockAllSyntheticPopulationIds)
				{
					_setAllPopulationIds = value;
				}
			}
		}

		#endregion


		#region IMonitorQuery Properties

		public override string MonitorName
		{
			get { return @"synthetic-population"; }
		}


		public override string MonitorDescription
		{
			get
			{
				// The mruindex hint is appended only while the MRU cache holds at least one entry.
				string description = string.Format(CultureInfo.InvariantCulture, @"Displays either the {0} totals or a specific {0}'s detailed information "
					+ " via the parameter 'id', provided that the process is not a feeder process.\n"
					+ "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n"
					+ @"Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip"
					+ (0 < CountMostRecentlyUsedIPAddresses ? "\nUse the 'mruindex' parameter to retrieve cached MRU IP-Address data." : string.Empty), @"SyntheticPopulation");
				return description;
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// The MRU structures exist only when useConnection is false; otherwise they stay null and
		/// the null checks in the count and monitor code cover that case. With a max cache size of
		/// 1000, the dictionary starts with capacity 1501 and the list with 1001.
		/// </summary>
		protected FeederSyntheticPopulationJob(bool useConnection, bool useConnectionWithDictionary) :
			base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			IsCompressed = true;

			if (!useConnection)
			{
				_spanMostRecentlyUsedIPAddressesMaxAgeSec = new TimeSpan(0, 0, _maxMostRecentlyUsedAgeSec);
				_dictionaryMostRecentlyUsedIPAddresses = new Dictionary<string, MostRecentlyUsedData>(1 + (int)(_maxMostRecentlyUsedCacheSize * 1.5));
				_listMostRecentlyUsedIPAddresses = new List<MostRecentlyUsedData>(1 + _maxMostRecentlyUsedCacheSize);
			}
		}

		#endregion


		#region Store/Restore Parameters

		/// <summary>
		/// Registers the two cache settings; because the age is turned into a TimeSpan in the
		/// constructor, an age set after Init leaves the existing instance unchanged, whereas a new
		/// cache size takes effect at the next insertion.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			ConfigParameter parameter = new ConfigParameter(ParameterMostRecentlyUsedMaxCacheSize, ParameterMostRecentlyUsedMaxCacheSizeDescription, ParameterMostRecentlyUsedMaxCacheSizeLimits);
			parameter.OnSetValue += new EventHandler(delegate(object sender, EventArgs e)
				{ _maxMostRecentlyUsedCacheSize = ((ConfigParameter)sender).ValueInt; });
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterMostRecentlyUsedMaxAgeSec, ParameterMostRecentlyUsedMaxAgeSecDescription, ParameterMostRecentlyUsedMaxAgeSecLimits);
			parameter.OnSetValue += new EventHandler(delegate(object sender, EventArgs e)
				{ _maxMostRecentlyUsedAgeSec = ((ConfigParameter)sender).ValueInt; });
			parameters.Add(parameter);
		}

		#endregion


		#region Init

		public static FeederSyntheticPopulationJob Init(bool useConnection)
		{
			return Init(useConnection, false);
		}

		public static FeederSyntheticPopulationJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			// Creation and monitor registration happen under one lock, so a second Init, even from
			// another thread, throws SingletonAlreadyInitializedException instead of replacing the
			// instance.
			lock (_lockSyntheticPopulation)
			{
				if (null != _instance)
				{
					throw new SingletonAlreadyInitializedException(FeederSyntheticPopulationJob.ClassName);
				}
				_instance = new FeederSyntheticPopulationJob(useConnection, useConnectionWithDictionary);
				MonitorQuerySingleton.Instance.Add(_instance);
			}
			return _instance;
		}

		#endregion


		#region IWorkerThread Methods

		/// <summary>
		/// Without a connection, saves the MRU cache on the first pass and then whenever at least
		/// 300 seconds have passed: last save at 10:00:00 means the next one happens on the first
		/// DoWork at or after 10:05:00. With a connection, the id set is rebuilt only when the base
		/// reports new data.
		/// </summary>
		public override bool DoWork()
		{
			bool hasNewData = base.DoWork();

			if (!UseConnection)
			{
				DateTime utcNow = DateTime.UtcNow;

				if (_lastWriteToDiskUtc.Equals(DateTime.MinValue)
					|| 300 <= (utcNow - _lastWriteToDiskUtc).TotalSeconds)
				{
					_lastWriteToDiskUtc = utcNow;

					ReadWriteMostRecentlyUsedIpAddresses(false);
				}
			}
			else
			{
				if (hasNewData)
				{
					UpdateSetAllPopulationIds();
				}
			}

			return hasNewData;
		}

		#endregion


		#region IMonitorQuery Methods

		public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter mqr = new HtmlWriter();

			MonitorFormat monitorFormat = MonitorFormat.UNKNOWN;

			int mostRecentlyUsedIpAddressIndex = 0;
			MostRecentlyUsedData mostRecentlyUsedIpAddressData = null;

			// The mruindex parameter is honoured only where the MRU list can exist; an unparsable,
			// negative or out-of-range index leaves the entry null, and the base results are
			// returned instead.
			if (!UseConnection || UseConnectionWithDictionary)
			{
				if (null != parameters && parameters.ContainsKey(MonitorParameterMostRecentlyUsedIndex))
				{
					if (Int32.TryParse(parameters[MonitorParameterMostRecentlyUsedIndex], out mostRecentlyUsedIpAddressIndex)
						&& 0 <= mostRecentlyUsedIpAddressIndex)
					{
						lock (_lockDictionary)
						{
							if (null != _listMostRecentlyUsedIPAddresses
								&& mostRecentlyUsedIpAddressIndex < _listMostRecentlyUsedIPAddresses.Count)
							{
								mostRecentlyUsedIpAddressData = _listMostRecentlyUsedIPAddresses[mostRecentlyUsedIpAddressIndex];
							}
						}
					}
				}
			}

			if (null != mostRecentlyUsedIpAddressData)
			{
				// monitorFormat is still UNKNOWN here, so the MRU entry is rendered in that format
				// whatever 'fmt' asked for.
				mqr.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, string.Format(@"{0}:{1}={2}", MonitorName, MonitorParameterMostRecentlyUsedIndex, mostRecentlyUsedIpAddressIndex)));
				mqr.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter<MostRecentlyUsedData>(monitorFormat, mostRecentlyUsedIpAddressData));
				mqr.BodyEndHtmlEnd();
			}
			else
			{
				mqr.Append(base.GetMonitorResults(parameters, responseContext));
			}

			return mqr.ToString();
		}


		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter mc = new HtmlWriter();
			// Puts the MRU cache count above the base monitor content.
			mc.Bold(@"most-recently-used-ip-address-data:").Br();
			mc.Table().TableKeyValueHeader();
			mc.Tr().Td(@"Count").Td(CountMostRecentlyUsedIPAddresses, @"right").TrEnd();
			mc.TableEnd().Hr();

			mc.Append(base.GetMonitorContent(format));

			return mc.ToString();
		}

		#endregion


		#region Protected Methods

		protected override void Initialize()
		{
			// Taken from the FeederMachineJob singleton at this point, so it stays null if that
			// singleton does not exist yet; DoWorkWriting checks for null before sending.
			_feederMachineJob = FeederMachineJob.Instance;

			base.Initialize();

			if (!UseConnection)
			{
				// Loads the saved MRU cache and drops expired entries before the first lookups.
				ReadWriteMostRecentlyUsedIpAddresses(true);
			}
		}


		protected override IBinaryReaderWriter CreateHeader()
		{
			return new BaseFileHeader(9);
		}


		/// <summary>
		/// Stops unless MachineJobUtility accepts this job for the current machine; when the base
		/// wrote new data, the file is sent to every server group named in the flags.
		/// </summary>
		protected override bool DoWorkWriting()
		{
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
			{
				return false;
			}

			bool hasNewData = base.DoWorkWriting();

			if (hasNewData && null != _feederMachineJob)
			{
				_feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
					FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
					FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
					FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
					FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
					FeederMachineJob.SendToMachineFlags.LogServersBgp |
					FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
			}

			return hasNewData;
		}


		/// <summary>
		/// Chooses between a full reload and nothing. A full feed runs when the first feed is
		/// incomplete or when it is time for one; otherwise, if a change date is known, any row
		/// changed after it escalates to a full feed. An incremental pass never loads single rows.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			LoggerTimer lt = new LoggerTimer(Log);

			FeederSyntheticPopulation synthetic;

			IHawkDataContext connection = FeederUtilityEF.GetHawkDataContextEF(Connection, 5 * 60);
			var tableQuery = connection.SyntheticPopulation;

			bool isFullFeed = !IsFirstFeedComplete || IsTimeToDoFullFeed();
			DateTime maxChangeDateUtc = DateTime.MinValue;
			connection.CommandTimeout = 5 * 60;

			if (!isFullFeed)
			{
				if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
				{
					// When MaxChangeDateUtc is still MinValue and no full feed is due, no query
					// runs at all.
					var countQuery = tableQuery.Where(c => c.ChangeDate > MaxChangeDateUtc);
					isFullFeed = 0 < countQuery.Count();
				}
			}

			if (isFullFeed)
			{
				var selectQuery = tableQuery.Select(c => c);

				foreach (var record in selectQuery)
				{
					// The maximum is taken over all rows, including inactive ones, so a change to
					// an inactive row is not seen as new on the next pass.
					if (record.ChangeDate > maxChangeDateUtc) maxChangeDateUtc = record.ChangeDate;

					// Only rows with status 0 become populations.
					if (record.StatusTypeId == 0)
					{
						synthetic = new FeederSyntheticPopulation(record);
						Add(synthetic);
					}
				}

				MaxChangeDateUtc = maxChangeDateUtc;

				// Restricted IP rules are loaded only after the population list is filled, because
				// that query walks the list.
				if (0 < CountList)
				{
					DoRestrictedIpAccessQuery();
					lt.Counter = CountList;
				}
			}

			lt.Stop();
			
		}


		

		/// <summary>
		/// When new data was read, drops the WebPageTest cache so it is rebuilt from the new
		/// dictionary, and raises the synchronization flag under its lock.
		/// </summary>
		protected override bool DoWorkReading()
		{
			bool hasNewData = base.DoWorkReading();

			if (hasNewData)
			{
				_wptPopulationMetadataCache = null;
				_wptUniquePopulationsCache = null;

				lock (_lockSyntheticPopulation)
				{
					_hasNewDataForSynchronization = true;
				}
			}
			return hasNewData;
		}


		protected override object GetMonitorItem(long id)
		{
			// Narrows the monitor's numeric id to the Int16 dictionary key.
			return this[(Int16)id];
		}


		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			// Adds the MRU-index search row only while the cache has entries.
			if (0 >= CountMostRecentlyUsedIPAddresses)
			{
				return string.Empty;
			}

			return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterMostRecentlyUsedIndex, @"MRU-Index", MonitorParameter.DataType.INT32);
		}

		#endregion


		#region Get Methods

		/// <summary>
		/// Returns false, leaving the ref arguments untouched, when there is no FeederMachineJob or
		/// no new data since the last call; the flag is cleared atomically, so only one caller
		/// handles each update.
		/// </summary>
		public bool GetSiblingPopulations(ref int indexSelf, ref int indexStartPopulations, ref List<FeederSyntheticPopulation> listSiblingPopulations, AvailableSyntheticPopulationType populationType = 0)
		{
			FeederMachineJob fmj = FeederMachineJob.Instance;

			if (null == fmj)
			{
				return false;
			}

			bool hasNewData = false;
			lock (_lockSyntheticPopulation)
			{
				hasNewData = _hasNewDataForSynchronization;
				if (hasNewData)
				{
					_hasNewDataForSynchronization = false;
				}
			}

			if (hasNewData)
			{
				int populationId = fmj.SyntheticPopulationId;
				int countDictionary = CountDictionary;
				Int32 i = 0;
				indexSelf = -1;
				indexStartPopulations = -1;

				// With new data, a sibling list is built only for an enabled machine with a
				// positive own population id and more than one population; otherwise
				// indexStartPopulations stays -1 and the list is set to null further down.
				if (1 < countDictionary
					&& 0 < populationId
					&& MachineJobUtility.IsMachineEnabled)
				{
					listSiblingPopulations = null;

					lock (_lockDictionary)
					{
						if (null != _dictionary)
						{
							listSiblingPopulations = _dictionary.Values.Where(x => x.PopulationType == populationType).ToList();
						}
					}
					countDictionary = null != listSiblingPopulations ? listSiblingPopulations.Count : 0;

					if (1 < countDictionary)
					{
						//	Sort by ASC for stable iteration and equal distribution of workload per synthetic population.
						listSiblingPopulations.Sort();

						//	Remove the SELF entry and get its index position.
						FeederSyntheticPopulation synthetic;
						// Example, assuming the sort orders by id: ids 3, 5, 8, 12 with own id 8
						// gives indexSelf 2 and list 3, 5, 12, and the next search sets
						// indexStartPopulations to 2 (id 12).
						for (i = 0; i < countDictionary; i++)
						{
							synthetic = listSiblingPopulations[(int)i];

							if (synthetic.Id == populationId)
							{
								listSiblingPopulations.RemoveAt((int)i);
								indexSelf = (int)i;
								break;
							}
						}

						//	Find the first list entry whose id is greater than the SELF entry.
						if (0 <= indexSelf)
						{
							countDictionary = listSiblingPopulations.Count;

							for (i = 0; i < countDictionary; i++)
							{
								synthetic = listSiblingPopulations[(int)i];

								if (synthetic.Id > populationId)
								{
									indexStartPopulations = (int)i;
									break;
								}
							}

							// When no remaining id is larger, for example with own id 12 in the
							// list above, the start wraps to 0.
							if (-1 == indexStartPopulations)
							{
								indexStartPopulations = 0;
							}
						}
					}
				}

				// Also covers the case where the own id was not in the list: the caller then gets
				// a null list although the method returns true.
				if (-1 == indexStartPopulations)
				{
					listSiblingPopulations = null;
				}
			}

			return hasNewData;
		}
		

		//	Validation cache specifically designed for the WebPageTest request Json response.

		public JsonObject GetWebPageTestMetadata(HashSet<Int16> populationsWithWebPageTestLocations)
		{
			// Reuses the cached object only when ObjectUtility.SafeSequenceEqual reports the
			// requested ids equal to those it was built for; otherwise it rebuilds one object per
			// matching population, holding the id and up to three URL arrays.
			JsonObject metadata = _wptPopulationMetadataCache;
			if (null != metadata && ObjectUtility.SafeSequenceEqual(populationsWithWebPageTestLocations, _wptUniquePopulationsCache))
			{
				return metadata;
			}

			List<JsonObject> populationsJsonResponseList = new List<JsonObject>();

			lock (_lockDictionary)
			{
				if (null != _dictionary)
				{
					Dictionary<string, JsonObject> populationJsonResponseObject;

					foreach (FeederSyntheticPopulation population in _dictionary.Values)
					{
						if (populationsWithWebPageTestLocations.Contains(population.Id))
						{
							populationJsonResponseObject = new Dictionary<string, JsonObject>();

							populationJsonResponseObject[JsonKeyId] = new JsonObject(population.Id);

							AddPopulationServerUrls(populationJsonResponseObject, population.ScheduleServerUrl, JsonKeySchedulers);
							AddPopulationServerUrls(populationJsonResponseObject, population.LogServerUrl, JsonKeyLoggers);
							AddPopulationServerUrls(populationJsonResponseObject, population.CaptureServerUrl, JsonKeyCaptures);

							populationsJsonResponseList.Add(new JsonObject(populationJsonResponseObject));
						}
					}
				}
			}

			metadata = new JsonObject(populationsJsonResponseList);

			_wptPopulationMetadataCache = metadata;
			// Stores a copy of the id set, so later changes to the caller's set do not alter the
			// cache key.
			_wptUniquePopulationsCache = new HashSet<Int16>(populationsWithWebPageTestLocations);

			return metadata;
		}

		/// <summary>
		/// Gets the schedule servers associated with the specified population.
		/// 
		/// NOTE: Currently compares Int32 and Int16 synthetic population ids!
		/// </summary>
		/// <param name="populationId">The population id.</param>
		public List<FeederMachine> GetScheduleServerMachines(int populationId, bool includeBackupPops)
		{
			// Returns null when there is no FeederMachineJob or no schedule server list. Otherwise
			// it returns the machines whose population id is in the set: for population 7 with
			// BackupId 4 and includeBackupPops, the set is {7, 4}.
			FeederMachineJob fmj = FeederMachineJob.Instance;

			List<ApplicationMachine> listApplicationMachineAll = fmj?.ListScheduleServersAll;
			if (null == listApplicationMachineAll)
			{
				return null;
			}

			HashSet<int> setPopulationIds = new HashSet<int>
			{
				populationId
			};

			if (includeBackupPops)
			{
				FeederSyntheticPopulation syntheticPopulation = this[(short)populationId];
				// If the indexer yields null or BackupId is 0 or less, no backup id is added.
				int backupPopulationId = syntheticPopulation?.BackupId ?? 0;

				if (0 < backupPopulationId)
				{
					setPopulationIds.Add(backupPopulationId);
				}
			}

			List<FeederMachine> listApplicationMachinesForPopulation = new List<FeederMachine>();
			foreach (ApplicationMachine applicationMachine in listApplicationMachineAll)
			{
				// Schedule servers without a FeederMachine entry are skipped.
				FeederMachine machine = fmj[applicationMachine.MachineId];
				if (null != machine && setPopulationIds.Contains((int)machine.SyntheticPopulationId))
				{
					listApplicationMachinesForPopulation.Add(machine);
				}
			}

			return listApplicationMachinesForPopulation;
		}


		public HashSet<Int16> GetBackedUpPopulations(Int16 populationId)
		{
			HashSet<Int16> backedUpPopulations = null;

			lock (_lockDictionary)
			{
				if (null != _dictionary)
				{
					// Returns null when the dictionary does not exist, and an empty set when no
					// population names this id as its backup.
					backedUpPopulations = new HashSet<Int16>(_dictionary.Values.Where(p => p.BackupId == populationId).Select(p => p.Id));
				}
			}

			return backedUpPopulations;
		}


		public Int16 GetSyntheticPopulationByIpAddress(string ipString)
		{
			//	Operational Requirement: This method can only be called via the server application.
			if (UseConnection)
			{
				throw new InvalidOperationException(@"The 'FeederSyntheticPopulationJob.GetSyntheticLocationByIpAddress' method can only be called via a server application.");
			}
			if (null == ipString)
			{
				throw new ArgumentNullException(nameof(ipString));
			}

			// Cache hits return at once. On a miss, each population is tested in dictionary order,
			// first its restricted IP rules and then its schedule server addresses, and the first
			// match wins. The ScheduleServerFeederMachineJob is asked only when no population
			// matches. Only positive results are cached, so a miss is looked up again on every
			// call.
			DateTime utcNow = DateTime.UtcNow;
			Int16 syntheticPopulationId = 0;

			MostRecentlyUsedData mruIPAddressData;
			lock (_lockDictionary)
			{
				if (_dictionaryMostRecentlyUsedIPAddresses.TryGetValue(ipString, out mruIPAddressData))
				{
					// An entry whose age equals the limit counts as expired: with 3600 seconds, an
					// entry created at 10:00:00 is dropped at 11:00:00. A hit does not move its
					// entry, so eviction follows creation order.
					if (mruIPAddressData.CreateTimeUtc <= utcNow - _spanMostRecentlyUsedIPAddressesMaxAgeSec)
					{
						_dictionaryMostRecentlyUsedIPAddresses.Remove(ipString);
						_listMostRecentlyUsedIPAddresses.Remove(mruIPAddressData);
						mruIPAddressData = null;
					}
				}
			}

			if (null == mruIPAddressData)
			{
				// An unparsable string returns 0 and adds nothing to the cache.
				if (IPAddress.TryParse(ipString, out IPAddress ipAddress))
				{
					FeederSyntheticPopulation syntheticPopulation;
					System.Collections.Generic.IList<RestrictedIPData> restrictedIPAddresses;
					System.Collections.Generic.IList<IPAddress> scheduleServerIPAddresses;

					lock (_lockDictionary)
					{
						if (null != _dictionary)
						{
							foreach (KeyValuePair<Int16, FeederSyntheticPopulation> kvp in _dictionary)
							{
								syntheticPopulation = kvp.Value;

								restrictedIPAddresses = syntheticPopulation.ListRestrictedIPData;
								if (null != restrictedIPAddresses)
								{
									foreach (RestrictedIPData restrictedIP in restrictedIPAddresses)
									{
										if (restrictedIP.IsMatch(ipAddress))
										{
											syntheticPopulationId = kvp.Key;
											break;
										}
									}
									if (0 < syntheticPopulationId)
									{
										break;
									}
								}

								scheduleServerIPAddresses = syntheticPopulation.ListScheduleServerIPAddresses;
								if (null != scheduleServerIPAddresses)
								{
									foreach (IPAddress scheduleServerIP in scheduleServerIPAddresses)
									{
										if (scheduleServerIP.Equals(ipAddress))
										{
											syntheticPopulationId = kvp.Key;
											break;
										}
									}
									if (0 < syntheticPopulationId)
									{
										break;
									}
								}
							}
						}
					}

					if (0 == syntheticPopulationId)
					{
						ScheduleServerFeederMachineJob sfmj = _feederMachineJob as ScheduleServerFeederMachineJob;
						syntheticPopulationId = null != sfmj ? sfmj.GetSyntheticPopulationByIpAddress(ipString) : (Int16)0;
					}

					if (0 < syntheticPopulationId)
					{
						mruIPAddressData = new MostRecentlyUsedData(ipString, syntheticPopulationId, utcNow);

						lock (_lockDictionary)
						{
							// Another thread may have cached the same IP between the two locked
							// sections; the check keeps Add from throwing on the duplicate key.
							if (!_dictionaryMostRecentlyUsedIPAddresses.ContainsKey(ipString))
							{
								_dictionaryMostRecentlyUsedIPAddresses.Add(ipString, mruIPAddressData);
								_listMostRecentlyUsedIPAddresses.Add(mruIPAddressData);
							}

							// Evicts from the front, the oldest inserted entries: with a limit of
							// 1000, adding the 1001st entry removes the entry at index 0.
							while (_listMostRecentlyUsedIPAddresses.Count > _maxMostRecentlyUsedCacheSize)
							{
								_dictionaryMostRecentlyUsedIPAddresses.Remove(_listMostRecentlyUsedIPAddresses[0].Name);
								_listMostRecentlyUsedIPAddresses.RemoveAt(0);
							}
						}
					}
				}
			}
			else
			{
				syntheticPopulationId = mruIPAddressData.SyntheticPopulationId;
			}

			return syntheticPopulationId;
		}

		#endregion


		#region Private Methods

		private void UpdateSetAllPopulationIds()
		{
			// Has no effect unless UseConnection is true; the keys are copied under
			// _lockDictionary and published under the set's own lock.
			if (!UseConnection)
			{
				return;
			}

			HashSet<Int16> setAllPopulationIds = null;

			lock (_lockDictionary)
			{
				if (null != _dictionary)
				{
					setAllPopulationIds = new HashSet<Int16>(_dictionary.Keys);
				}
			}

			SetAllPopulationIds = setAllPopulationIds;
		}

		/// <summary>
		/// Runs entirely under _lockDictionary. Loading replaces the list from the cache file, and
		/// both modes then drop expired entries and rebuild the dictionary from what remains;
		/// saving writes the pruned list. If a name occurs twice in the list, the later entry wins
		/// in the dictionary.
		/// </summary>
		private void ReadWriteMostRecentlyUsedIpAddresses(bool read)
		{
			DateTime utcNow = DateTime.UtcNow;
			DateTime createTimeOldestUtc = utcNow - _spanMostRecentlyUsedIPAddressesMaxAgeSec;

			string mostRecentlyUsedIPAddressDataFile = FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryCache, MostRecentlyUsedDataFileName);

			lock (_lockDictionary)
			{
				if (read)
				{
					BinaryFile.ReadWrite(read
							, MostRecentlyUsedDataFileVersion
							, mostRecentlyUsedIPAddressDataFile
							, _listMostRecentlyUsedIPAddresses
							, true
							, true
							, Log
							, _lockDictionary
							, true
							, true);
				}


				_dictionaryMostRecentlyUsedIPAddresses.Clear();

				MostRecentlyUsedData mruIPAddress;
				// After a removal, j is decremented so the element shifted into that slot is
				// checked next, and the bound i shrinks with it. For [old A, B], A is removed at
				// index 0 and B is then checked at index 0.
				for (Int32 i = _listMostRecentlyUsedIPAddresses.Count, j = 0; j < i; j++)
				{
					mruIPAddress = _listMostRecentlyUsedIPAddresses[(int)j];

					// Entries are kept only if strictly newer than the cutoff, the same boundary
					// the lookup uses to expire them.
					if (mruIPAddress.CreateTimeUtc > createTimeOldestUtc)
					{
						_dictionaryMostRecentlyUsedIPAddresses[mruIPAddress.Name] = mruIPAddress;
					}
					else
					{
						_listMostRecentlyUsedIPAddresses.RemoveAt((int)j--);
						i--;
					}
				}

				if (!read)
				{
					BinaryFile.ReadWrite(read
							, MostRecentlyUsedDataFileVersion
							, mostRecentlyUsedIPAddressDataFile
							, _listMostRecentlyUsedIPAddresses
							, true
							, true
							, Log
							, _lockDictionary
							, false
							, true);
				}
			}
		}


		/// <summary>
		/// Loads restricted IP rules for every population in the list; the counter counts the rules
		/// that AddRestrictedIPData accepts.
		/// </summary>
		private void DoRestrictedIpAccessQuery()
		{
			ILogger logger = Log;
			LoggerTimer lt = new LoggerTimer(logger);

			Int16 syntheticPopulationId = 0;
			int countList = _list.Count;
			int i = 0;
			FeederSyntheticPopulation syntheticPopulation;

			IHawkDataContext connection = FeederUtilityEF.GetHawkDataContextEF(Connection, 5 * 60);
			var tableQuery = connection.RestrictedIPAccess;
			connection.CommandTimeout = 60;

			// The filter captures the local syntheticPopulationId, and the query runs each time it
			// is enumerated, so each pass of the loop below fetches the rules for the population
			// id it has just set.
			var whereQuery = tableQuery.Where(c => c.ObjectTypeId == 44 && c.ObjectId == syntheticPopulationId && c.StatusTypeId == 0);

			while (i < countList)
			{
				syntheticPopulation = _list[i++];
				syntheticPopulationId = syntheticPopulation.Id;

				foreach (var ipAccess in whereQuery)
				{
					if (syntheticPopulation.AddRestrictedIPData(ipAccess.IpCidrOrDomain))
					{
						lt.Counter++;
					}
				}
			}

			lt.Stop();

		}


		/// <summary>
		/// Splits a comma-separated URL string and trims each part: "a, b" becomes ["a", "b"]. A
		/// null string leaves the property out, while an empty string splits into one empty element
		/// and so yields an array holding one empty string.
		/// </summary>
		private void AddPopulationServerUrls(Dictionary<string, JsonObject> populationJsonResponseObject, string serverUrls, string jsonPropertyToSet)
		{
			List<JsonObject> serverUrlsJsonResponse = new List<JsonObject>();

			string[] serverUrlsArray = serverUrls?.Split(',');
			if (null != serverUrlsArray)
			{
				for (int i = 0; i < serverUrlsArray.Length; i++)
				{
					serverUrlsJsonResponse.Add(new JsonObject(serverUrlsArray[i].Trim()));
				}
			}

			if (0 < serverUrlsJsonResponse.Count)
			{
				populationJsonResponseObject[jsonPropertyToSet] = new JsonObject(serverUrlsJsonResponse);
			}
		}

		#endregion
	}
}
