using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// Handles blocking URL scenario - if URL times out too often job pool skips them until that URL will be
	/// ok for some time, incrementing this period every time.
	/// OK urls are kept for some minutes to be allowed
	/// </summary>
	public class ApiJobPoolEndpointManager  : IMonitorHeaderContentFooter
	{
		private const int DefaultCapacity = 101;

		/// <summary>
		/// we will clean OK urls older than this
		/// </summary>
		private const int MinAgeMinutesToExpireOKUrls = 10;

		public int CountBadHosts
		{
			get { return _dictionaryBadHosts.Count; }
		}

		public int CountOkHosts
		{
			get { return _dictionaryOkHosts.Count; }
		}
		public int CountBadDivisionHosts
		{
			get { return _dictionaryBadDivisionUrls.Count; }
		}

		/// <summary>
		/// all working hosts, no matter which division had contacted us
		/// </summary>
		private Dictionary<string, ApiTimestampCounter> _dictionaryOkHosts = new Dictionary<string, ApiTimestampCounter>(DefaultCapacity);

		/// <summary>
		/// division specific url list that does not work
		/// </summary>
		private Dictionary<string, ApiTimestampCounter> _dictionaryBadDivisionUrls = new Dictionary<string, ApiTimestampCounter>(DefaultCapacity);

		/// <summary>
		/// Host - all divisions
		/// Not working hosts - all divisions
		/// </summary>
		private Dictionary<string, ApiTimestampCounter> _dictionaryBadHosts = new Dictionary<string, ApiTimestampCounter>(DefaultCapacity);

		private object _lockObject = new object();

		public ApiJobPoolEndpointManager()
		{
		}
		private static string GetDivisionUrlKey(int divisionId, string url)
		{
			return $"{divisionId}|{url}";
		}

		private static void GetMonitorContentUrls(string label, MivoRia.Common.Core.Web.HtmlWriter w, Dictionary<string, ApiTimestampCounter> dictionary)
		{
			int count = dictionary.Count;

			w.Tr().Td($"{label} [{count:n0}]").Td();
			if (0 < count)
			{
				w.Table().Tr()
						.Th("Key")
						.Th("Timestamp (UTC)")
						.Th("Counter")
					.TrEnd();
				// Keys are copied and sorted so the rows come out in a stable order. TryGetValue
				// is a guard in case a key has gone by the time its row is written.
				List<string> keysList = dictionary.Keys.ToList();
				if (1 < count)
					keysList.Sort();
				for(int p = 0; p < count; p++)
				{
					string key = keysList[p];
					ApiTimestampCounter value;
					if (dictionary.TryGetValue(key, out value))
					{
						w.Tr()
							.Td(key)
							.Td(MivoRia.Common.Core.Web.HtmlUtility.Nobr(MivoRia.Common.Core.Utility.DateTimeUtility.GetString(value.Timestamp, MivoRia.Common.Core.Utility.DateTimeUtility.Format.YYYYSMMSDDSHHMMSS)))
							.Td(value.Counter)
							.TrEnd();
					}
				}
				w.TableEnd();
			}
			else
			{
				w.Space();
			}
			w.TdEnd().TrEnd();
		}

		public string GetMonitorHeader(MivoRia.Common.Interfaces.Core.MonitorFormat format)
		{
			MivoRia.Common.Core.Web.HtmlWriter w = new MivoRia.Common.Core.Web.HtmlWriter();
			w.Table().TableKeyValueHeader();
			return w.ToString();
		}

		public string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
		{
			MivoRia.Common.Core.Web.HtmlWriter w = new MivoRia.Common.Core.Web.HtmlWriter();
			// The tables are read under the lock so they cannot change while being rendered.
			lock (_lockObject)
			{
				GetMonitorContentUrls("Bad-Division-URLs", w, _dictionaryBadDivisionUrls);
				GetMonitorContentUrls("Bad-Hosts", w, _dictionaryBadHosts);
				GetMonitorContentUrls("OK-Hosts", w, _dictionaryOkHosts);
			}
			return w.ToString();
		}

		public string GetMonitorFooter(MivoRia.Common.Interfaces.Core.MonitorFormat format)
		{
			return MivoRia.Common.Core.Web.HtmlUtility.TableEnd();
		}

		/// <summary>
		/// Checkes if an item is ready to be executed, less restrictive as URL is unknown (like creating it)
		/// </summary>
		/// <param name="utcNow"></param>
		/// <param name="item"></param>
		/// <param name="divisionId"></param>
		/// <param name="maxRetryWaitSec"></param>
		/// <returns></returns>
		public bool IsReadyForPushAttempt(DateTime utcNow, BaseApiDataObserver item, int divisionId, int maxRetryWaitSec)
		{
			// Empty or null URLs are never ready, so items without a URL are not pushed here.
			bool isReady = false;

			string url = item.Url;
			if (false == string.IsNullOrEmpty(url))
			{
				lock (_lockObject)
				{
					// Bad hosts are keyed by host alone, so a failing host blocks every division
					// and URL on it. If no host can be parsed, the whole URL is the key.
					string hostUrl = MivoRia.Common.Core.Web.UrlUtility.GetHostFromUrl(url) ?? url;
					string divisionUrl = GetDivisionUrlKey(divisionId, url);

					//1. do not go for bad hosts until their retry wait has passed
					ApiTimestampCounter timestampCounter;
					// A host is only held back while its retry wait runs. Once the wait is over,
					// the division check still applies.
					if (false == _dictionaryBadHosts.TryGetValue(hostUrl, out timestampCounter)
						|| BaseApiDataObserver.IsReadyForPushAttempt(utcNow, maxRetryWaitSec, timestampCounter.Timestamp, timestampCounter.Counter))
					{
						//2. do not execute bad urls with same division until their retry wait has passed
						if (false == _dictionaryBadDivisionUrls.TryGetValue(divisionUrl, out timestampCounter)
							|| BaseApiDataObserver.IsReadyForPushAttempt(utcNow, maxRetryWaitSec, timestampCounter.Timestamp, timestampCounter.Counter)) 
						{
							//3. next decision to be made by the item itself since there was no bad url data for it and either this same host = ok
							//or this is unknown
							isReady = item.IsReadyForPushAttempt(utcNow, maxRetryWaitSec)
										|| _dictionaryOkHosts.TryGetValue(hostUrl, out timestampCounter);
						}
					}
				}
			}
			return isReady;
		}

		public void UpdateStatus(BaseApiDataObserver item, int divisionId, bool isSuccess, bool isConnectionSuccessful, DateTime timestamp)
		{
			string exampleURL = item.Url;
			string hostUrl = (MivoRia.Common.Core.Web.UrlUtility.GetHostFromUrl(exampleURL) ?? exampleURL);

			lock (_lockObject)
			{
				//1. bad host- technical issue
				if (false == string.IsNullOrEmpty(hostUrl))
				{
					ApiTimestampCounter timestampCounter;
					if (!_dictionaryBadHosts.TryGetValue(hostUrl, out timestampCounter))
					{
						if (false == isConnectionSuccessful)
						{
							// A host moving from OK to bad keeps its old counter and timestamp
							// instead of starting at 1. Its retry wait therefore carries over from
							// the earlier failures.
							if (false == _dictionaryOkHosts.TryGetValue(hostUrl, out timestampCounter))
								timestampCounter = new ApiTimestampCounter(timestamp, 1);
							else
								_dictionaryOkHosts.Remove(hostUrl);
							//if host was ok and did not exist it broken - add it to dictionary
							_dictionaryBadHosts[hostUrl] = timestampCounter;
						}
					}
					else
					{
						if (isConnectionSuccessful)
						{
							_dictionaryBadHosts.Remove(hostUrl);
							// On recovery the same counter object moves to the OK table with its
							// last failure timestamp. CleanOldOkUrls ages it from that time, so it
							// can be dropped soon after recovery.
							_dictionaryOkHosts[hostUrl] = timestampCounter;
						}
						else
						{
							// Each further connection failure raises the counter, which lengthens
							// the wait checked by BaseApiDataObserver.IsReadyForPushAttempt.
							timestampCounter.IncrementCounter(timestamp);
						}
					}
				}
				//2. bad url for division - some custom issue like rejected response if values
				if (isSuccess)
				{
					// Any success clears the division entry, even if the host is still listed as
					// bad.
					_dictionaryBadDivisionUrls.Remove(GetDivisionUrlKey(divisionId, exampleURL));
				}
				else if (isConnectionSuccessful)
				{
					//do not count as bad if problem was with host, 
					//but note that host could be valid in other division - thus no major breakage
					string divisionUrl = GetDivisionUrlKey(divisionId, exampleURL);

					ApiTimestampCounter timestampCounter;
					if (false == _dictionaryBadDivisionUrls.TryGetValue(divisionUrl, out timestampCounter))
					{
						timestampCounter = new ApiTimestampCounter(timestamp, 1);

						_dictionaryBadDivisionUrls[divisionUrl] = timestampCounter;
					}
					else
					{
						timestampCounter.IncrementCounter(timestamp);
					}
				}
			}
		}

		public void CleanOldOkUrls(string jobPoolClassName)
		{
			MivoRia.Common.Core.Log.LoggerTimer timeLogger = new LoggerTimer(MivoRia.Common.Core.Log.LoggerSingleton.Log, "ApiJobPoolEndpointManager.CleanOldOkUrls - " + jobPoolClassName);
			DateTime utcNow = timeLogger.UtcStartTime;

			ApiTimestampCounter timestamp;

			// Keys are collected first and removed afterwards, because removing during the foreach
			// would break the enumeration.
			List<string> deleteList = new List<string>();
			int cleanCountNum = 0;
			//1. cleanup- OK hosts
			lock (_lockObject)
			{
				foreach (var keyValuePair in _dictionaryOkHosts)
				{
					timestamp = keyValuePair.Value;
					// Example: an OK host stamped at 12:00 is removed by a run at 12:10 or later.
					if (utcNow >= timestamp.Timestamp.AddMinutes(MinAgeMinutesToExpireOKUrls))
						deleteList.Add(keyValuePair.Key);
				}
				cleanCountNum = deleteList.Count;
				if (0 < cleanCountNum)
				{
					for (int p = 0; p < cleanCountNum; p++)
					{
						_dictionaryOkHosts.Remove(deleteList[p]);
					}
				}
			}

			// The timer is stopped and logged only when something was removed, so empty runs write
			// no log entry.
			if (0 < cleanCountNum)
			{
				timeLogger.Counter = cleanCountNum;
				timeLogger.Stop();
			}
		}

		public void Clear()
		{
			lock (_lockObject)
			{
				_dictionaryBadHosts.Clear();
				_dictionaryOkHosts.Clear();
				_dictionaryBadDivisionUrls.Clear();
			}
		}

	}




}
