/*
 * Keeps a per-name-server record of DNS lookup times and uses it to choose which user-supplied
 * name servers in a trace group to try, favoring the fastest by a configured percentage. The
 * single instance comes from Init, which also registers it for monitor queries. The static Update
 * feeds it lookup results from trace stats, and ChooseBiasedGroupItems reads it to order
 * candidates. Configuration callbacks write the static active flag, bias percentage and expiry age
 * that the instance reads. Each DoWork pass first drops records older than the expiry age, then
 * calls the base job except on the first iteration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SystemS = System;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using CoreIO = MivoRia.Common.Core.IO;
using UtilityFile = MivoRia.Common.Core.IO.FileUtility;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

//**************************************************************************
/// <summary>
/// Manages the TestEngine's cache of 'DnsExperienceNameServerCacheData'.
/// </summary>
/// <remarks>
/// This selects either the 1st, 2nd, or last DNS-Name-Server in the trace based 
/// on order of best round-trip-time (RTT).
/// To set the % bias to choose this, set the '_biasPercentage' variable.
/// </remarks>
internal class DnsExperienceNameServerCacheJob : DictionaryJob<string, DnsExperienceNameServerCacheData>,
	IMonitorQuery
{
	#region Constants
	private const string CacheFileName = "dns_experience_name_server_job_cache.dat.gz";
	private const byte CurrentFileVersion = 1;
	
	/// <summary>
	/// Read as default 80, minimum 50, maximum 100, in the same order the expiry limits below are
	/// noted.
	/// </summary>
	private static readonly ConfigParameterIntegerLimits ParameterBiasPercentageLimits =
		new ConfigParameterIntegerLimits(80, 50, 100);

	private const string ParameterIsActive = "DnsExperienceNameServerCacheJobIsActive";
	private const string ParameterIsActiveDescription = "If set, then the 'DNS-Experience' anme-server cache job will be activated.";
	private const bool ParameterIsActiveDefault = true;

	private const string ParameterBiasPercentage = "DnsExperienceNameServerCacheJobBiasPercentage";
	private const string ParameterBiasPercentageDescription =
		"Specifies the % of the time to choose the best RTT (round-trip-time) from a set of Domain Name Servers.";
	
	private const string ParameterMinAgeSecToExpire = "DnsExperienceNameServerCacheJobMinAgeSecToExpire";
	private const string ParameterMinAgeSecToExpireDescription =
		"Specifies the min-#-of-sec to expire the 'DnsExperienceNameServerCacheData' data.";
	private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecToExpireLimits =
		new ConfigParameterIntegerLimits(86400, 3600, 2592000);  // min 1 hour, max 30 days, default 1 day

	private const string MonitorParameterAll = "all";
	private const string MonitorParameterNameServer = "name";
	#endregion

	//-----------------------------------------------------------------------
	#region Variables and Properties members

	private static object _lockStatic = new object();
	private static DnsExperienceNameServerCacheJob _instance = null;
	/// <summary>
	/// Static, so configuration callbacks can set them before any instance exists; the instance
	/// reads them on each use.
	/// </summary>
	private static bool _isActive = ParameterIsActiveDefault;
	private static int _biasPercentage = ParameterBiasPercentageLimits.DefaultInt;
	private static int _minAgeSecToExpire = ParameterMinAgeSecToExpireLimits.DefaultInt;

	//---
	public static DnsExperienceNameServerCacheJob Instance
	{
		get { return _instance; }
	}

	//---
	public static bool IsActive
	{
		get { return _isActive; }
	}

	//---
	public static bool IsActiveWithInstance
	{
		get
		{
			// True only after Init has run and while the configuration flag is on; the static
			// Update does nothing otherwise.
			return (_isActive && (_instance != null));
		}
	}

	//---
	public string MonitorName
	{
		get { return "dns-experience-name-server-cache-job"; }
	}

	//---
	public string MonitorDescription
	{
		get
		{
			return "This displays the current state of the 'DNS-Experience' cache-job." +
				"<br/>To show a specific name server, apply the 'name=<i>server</i>' to the request.<br/>To show all the cached name servers, apply the 'all=1' to the request.";
		}
	}
	#endregion

	//-----------------------------------------------------------------------
	#region Constructors

	//---
	protected DnsExperienceNameServerCacheJob(bool createDictionary)
		: base(CurrentFileVersion, CacheFileName, UtilityFile.DirectoryCache, true)
	{
		CreateDictionary();
	}
	#endregion

	//-----------------------------------------------------------------------
	#region Static and instance methods

	//---
	public static DnsExperienceNameServerCacheJob Init()
	{
		return Init(false);
	}

	//---
	public static DnsExperienceNameServerCacheJob Init(ILogger logger)
	{
		// Goes through Init(false), so it throws like the other overloads if an instance already
		// exists; the logger is attached after monitor registration.
		DnsExperienceNameServerCacheJob inst = Init(false);
		inst.Log = logger;
		return inst;
	}

	//---
	public static DnsExperienceNameServerCacheJob Init(bool createDictionary)
	{
		// The lock keeps two concurrent callers from both creating an instance; a second call to
		// any Init overload throws instead of returning the existing one.
		lock (_lockStatic)
		{
			if (_instance == null)
			{
				_instance = new DnsExperienceNameServerCacheJob(createDictionary);
				MonitorQuerySingleton.Instance.Add(_instance);
			}
			else
			{
				throw new InvalidOperationException("The 'DnsExperienceNameServerCacheJob' has already been instantiated.");
			}
		}

		return _instance;
	}

	//---
	public static void AddParameters(ConfigParameterContainer parameters)
	{
		ConfigParameter param = new ConfigParameter(ParameterBiasPercentage,
			ParameterBiasPercentageDescription, ParameterBiasPercentageLimits);
		// Each handler copies the parameter's new value into the matching static field, which is
		// how configuration changes reach a running job.
		param.OnSetValue += new SystemS.EventHandler(param_OnSetValueBiasPercentage);
		parameters.Add(param);

		//---
		param = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, true);
		param.OnSetValue += new SystemS.EventHandler(param_OnSetValueIsActive);
		parameters.Add(param);

		//---
		param = new ConfigParameter(ParameterMinAgeSecToExpire,
			ParameterMinAgeSecToExpireDescription, ParameterMinAgeSecToExpireLimits);
		param.OnSetValue += new SystemS.EventHandler(param_OnSetValueMinAgeSecToExpire);
		parameters.Add(param);
	}

	//---
	private static int CompareByLookupTime(DnsExperienceNameServerCacheData data1,
		DnsExperienceNameServerCacheData data2)
	{
		// Ascending, so the smallest most-recent lookup time sorts first.
		return data1.MostRecentLookupTimeMSec.CompareTo(data2.MostRecentLookupTimeMSec);
	}

	//---
	private static void param_OnSetValueBiasPercentage(object sender, SystemS.EventArgs e)
	{
		_biasPercentage = ((ConfigParameter) sender).ValueInt;
	}

	//---
	private static void param_OnSetValueIsActive(object sender, SystemS.EventArgs e)
	{
		_isActive = ((ConfigParameter) sender).ValueBool;
	}

	//---
	private static void param_OnSetValueMinAgeSecToExpire(object sender, SystemS.EventArgs e)
	{
		_minAgeSecToExpire = ((ConfigParameter) sender).ValueInt;
	}

	//---
	public override bool DoWork()
	{
		// Expired records are removed on every pass, including the first; on the first iteration
		// base.DoWork is skipped and the result stays true.
		bool result = true;

		// Clean-up old cache-data.
		CleanOldData();

		//---
		if (!IsFirstIteration)
			result = base.DoWork();

		return result;
	}

	//---
	public string GetMonitorResults(IDictionary<string, string> parameters,
		IMonitorQueryResponseContext responseContext)
	{
		HtmlWriter result = new HtmlWriter();

		//---
		MonitorFormat format = MonitorFormat.None;
		// Only the exact value "1" for all turns on the full listing, and when it does, any name
		// filter is ignored.
		bool showAll = false;
		string showNameServer = null;
		string parametersDisplay;

		//---
		if ((parameters != null) && parameters.TryGetValue(MonitorParameterAll, out parametersDisplay))
			showAll = String.Equals("1", parametersDisplay);

		//---
		if (!showAll && (parameters != null) &&
			parameters.TryGetValue(MonitorParameterNameServer, out parametersDisplay) &&
			!String.IsNullOrEmpty(parametersDisplay))
		{
			// The filter also appears in the title suffix, e.g. name=ns1 gives
			// "dns-experience-name-server-cache-job:name=ns1".
			showNameServer = parametersDisplay;
		}

		//---
		result.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
			String.Format(CultureInfo.InvariantCulture, "{0}{1}", MonitorName,
			(showAll ? String.Format(CultureInfo.InvariantCulture, ":{0}=1", MonitorParameterAll) :
			(showNameServer != null) ? String.Format(CultureInfo.InvariantCulture, ":{0}={1}", MonitorParameterNameServer, showNameServer) : String.Empty)
			)));

		//---
		result.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));

		//---
		int countNameServers = Count;
		// The count is read once and always shown; details follow only when there is at least one
		// record and a filter was given.
		result.TableKeyValueRecord("Count-Name-Servers", countNameServers);
		result.TableEnd();

		//---
		if ((0 < countNameServers) && (showAll || (showNameServer != null)))
		{
			//---
			if (showAll)
			{
				result.Hr(2);

				// Printed cached data.
				lock (_lockDictionary)
				{
					// The whole dictionary is rendered under its lock so updates cannot change it
					// mid-listing.
					result.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryData));
				}
			}

			//---
			else
			{
				// A null result means the name is not cached, and then only the count is shown.
				DnsExperienceNameServerCacheData data = this[showNameServer];
				if (data != null)
				{
					result.Hr(2);
					result.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, data));
				}
			}
		}

		//---
		result.BodyEndHtmlEnd();
		return result.ToString();
	}

	//---
	public List<DnsTraceDataLevelGroupItem> ChooseBiasedGroupItems(IList<DnsTraceDataLevelGroupItem> listItems,
		bool onlyPickOne)
	{
		//---
		List<DnsTraceDataLevelGroupItem> result = new List<DnsTraceDataLevelGroupItem>();
		// Null and empty input both give an empty list.
		int countListItems = (listItems != null) ? listItems.Count : 0;

		//---
		if (0 < countListItems)
		{
			//---
			if (1 < countListItems)
			{
				// Sort from lowest to highest lookup-time.
				List<DnsExperienceNameServerCacheData> listCacheItemsSorted = new List<DnsExperienceNameServerCacheData>();
				Dictionary<string, DnsTraceDataLevelGroupItem> dictionaryMatchingItemsFromList = new Dictionary<string, DnsTraceDataLevelGroupItem>();
				DnsExperienceNameServerCacheData cacheData = null;

				//---
				for (int i = 0; i < countListItems; i++)
				{
					//---
					DnsTraceDataLevelGroupItem level = listItems[i];
					// With more than one input item, only user-supplied name servers are ranked;
					// other levels are left out of the result entirely.
					if (level.DnsType != AvailableDnsTraceType.DnsFromUser)
						continue;

					//---
					// Filter-out trailing '.' in name.
					string nameServer = DnsTraceData.FilterTrailingDot(level.Info);
					// Items whose name is empty after the trailing dot is removed are skipped.
					if (String.IsNullOrEmpty(nameServer))
						continue;
					
					cacheData = this[nameServer];

					// If Domain Name Server isn't cached, use new (uncached) data for it.
					if (cacheData == null)
					{
						// The fresh record is not stored in the cache; it only takes part in this
						// call's sort.
						cacheData = new DnsExperienceNameServerCacheData(nameServer);
					}

					//---
					listCacheItemsSorted.Add(cacheData);
					// Maps each name back to its input item; if a name repeats, the later item
					// replaces the earlier one here while both records stay in the sort list.
					dictionaryMatchingItemsFromList[nameServer] = level;
				}

				//---
				countListItems = listCacheItemsSorted.Count;
				// Now counts only the kept items, which may be zero, one or fewer than the input.
				if (0 < countListItems)
				{
					//---
					if (1 < countListItems)
					{
						//---
						listCacheItemsSorted.Sort(CompareByLookupTime);

						// Choose either first (fastest), or one of the others, based on random percentage.
						int randomPercentage = RandomizeUtility.RandomInt(1, 100, true);
						bool pickFromTopBiasedProbability = (randomPercentage <= _biasPercentage);
						// Example with three sorted servers and bias 80: a draw of 90 exceeds the
						// bias, so start is Math.Min(2, 1) = 1 and end is 2, and the pick falls
						// among the two slower servers; a draw of 40 gives start and end 0, the
						// fastest. With two servers, a draw of 90 gives start and end 1, so the
						// slower one is taken without a second draw.
						int inclusiveStartIndex = pickFromTopBiasedProbability ? 0 : Math.Min(countListItems -1, 1);  // First 2nd slowest.
						int inclusiveEndIndex = pickFromTopBiasedProbability ? 0 : countListItems - 1;  // First or last.
						int chosenIndex = (inclusiveStartIndex < inclusiveEndIndex) ?
							RandomizeUtility.RandomInt(inclusiveStartIndex, inclusiveEndIndex, true) : inclusiveStartIndex;
						cacheData = listCacheItemsSorted[chosenIndex];

						//---
						DnsTraceDataLevelGroupItem chosenLevel;
						// The sorted record is mapped back by name, so the result holds the input
						// items, not cache records.
						if ((cacheData != null) && dictionaryMatchingItemsFromList.TryGetValue(cacheData.NameServer, out chosenLevel))
						{
							result.Add(chosenLevel);
						}

						//---
						if (!onlyPickOne)
						{
							//---
							List<int> listRemainingIndexes = new List<int>(countListItems);
							// When more than one is wanted, the chosen item leads and every other
							// kept server follows in random order, not by lookup time.
							for (int i = 0; i <= (countListItems -1); i++)
							{
								if (i == chosenIndex)  // Already added chosen (primary), skip.
									continue;

								listRemainingIndexes.Add(i);
							}

							//---
							while (0 < listRemainingIndexes.Count)
							{
								// Choose randomly to decisively add remaining, not-yet, processed indexes.
								chosenIndex = (1 < listRemainingIndexes.Count)
									? RandomizeUtility.RandomInt(0, listRemainingIndexes.Count, false)
									: 0;

								//---
								int remainingIndex = listRemainingIndexes[chosenIndex];
								// Removing the drawn index makes each remaining server get added
								// once.
								listRemainingIndexes.RemoveAt(chosenIndex);

								//---
								cacheData = listCacheItemsSorted[remainingIndex];
								if ((cacheData != null) && dictionaryMatchingItemsFromList.TryGetValue(cacheData.NameServer, out chosenLevel))
								{
									result.Add(chosenLevel);
								}
							}
						}
					}
					else  // Only 1, set it.
					{
						// Only one item passed the filter, so it is returned without a draw.
						cacheData = listCacheItemsSorted[0];

						DnsTraceDataLevelGroupItem chosenLevel;
						if ((cacheData != null) && dictionaryMatchingItemsFromList.TryGetValue(cacheData.NameServer, out chosenLevel))
						{
							result.Add(chosenLevel);
						}
					}
				}
			}
			else // Only 1, set it.
			{
				// A single input item is returned as is, without the type and name checks applied
				// to longer lists.
				result.Add(listItems[0]);
			}
		}
		
		//---
		return result;
	}

	//---
	public static void Update(DnsTraceDataLevelGroupStats stats)
	{
		if (IsActiveWithInstance)
		{
			// A nonzero socket error is recorded with Int32.MaxValue so that a failing server
			// sorts after servers with a real lookup time.
			int lookupTimeMSec = ((int) stats.SocketErrorCode == 0) ?
				stats.LookupTimeMSec : Int32.MaxValue;  // Force a error as last, not first.
			_instance.Update(stats.ServerAddressInput, lookupTimeMSec);
		}
	}

	//---
	public void Update(string nameServer, int lookupTimeMSec)
	{
		//---
		if (String.IsNullOrEmpty(nameServer))
			return;

		DnsExperienceNameServerCacheData data;
		DateTime utcNow = DateTime.UtcNow;

		//---
		lock (_lockDictionary)
		{
			//---
			if (!_dictionaryData.TryGetValue(nameServer, out data))
			{
				// The first result for a name creates its record; later results update the same
				// record under the lock.
				data = new DnsExperienceNameServerCacheData(nameServer);
				_dictionaryData.Add(nameServer, data);
			}

			//---
			data.Update(utcNow, lookupTimeMSec);
		}
	}

	//---
	private bool CleanOldData()
	{
		//---
		int countItems = Count;
		// An empty cache returns false at once, without timing or scanning.
		if (countItems == 0)
			return false;

		//---
		LoggerTimer loggerTimer = new LoggerTimer(Log);
		DateTime utcNow = loggerTimer.UtcStartTime;
		// Example: with the default 86400 seconds at noon, records stamped at or before noon the
		// previous day are removed.
		DateTime utcMaxExpireAge = utcNow.AddSeconds(-_minAgeSecToExpire);
		List<string> listExpired = new List<string>(Math.Max(10, countItems / 2));

		//---
		lock (_lockDictionary)
		{
			//---
			foreach (KeyValuePair<string, DnsExperienceNameServerCacheData> pair in _dictionaryData)
			{
				// Keys are collected first and removed after the scan, so the dictionary is not
				// changed while it is being enumerated.
				if (pair.Value.UtcTimestamp <= utcMaxExpireAge)
					listExpired.Add(pair.Key);
			}

			//---
			if (0 < listExpired.Count)
			{
				foreach (string expiredKey in listExpired)
				{
					_dictionaryData.Remove(expiredKey);
				}
			}
		}

		//---
		loggerTimer.Counter = listExpired.Count;
		loggerTimer.Stop();
		// True when at least one record was removed; that count is stored on the timer before it
		// stops.
		return (0 < loggerTimer.Counter);
	}
	#endregion
}
