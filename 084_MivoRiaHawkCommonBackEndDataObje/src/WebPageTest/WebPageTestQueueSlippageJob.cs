/*
 * Keeps hourly TestQueueSlippageNotificationJobStats buckets in a single list job, newest first,
 * cached to a gzip file and capped at MaxStats, and exposes them as a monitor query. Init creates
 * and registers the one instance, and AddParameters connects a config value that updates both
 * MaxStats and the live list cap. IncrementSlippage finds or creates the hour bucket through
 * GetInterval and records slippage in it. GetMonitorResults reads the request parameters, picks
 * either one bucket by recency index or all buckets in a time range, and renders them as HTML or
 * JSON. Every access to _listData here holds _lockList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	public class WebPageTestQueueSlippageJob : ListJob<TestQueueSlippageNotificationJobStats>, IMonitorQuery
    {
        #region ConstantDeclarations

	    public const string ClassName = "WebPageTestQueueSlippageJob";

		public const byte CurrentFileVersion = 1;
		
		public const string MonitorNameFixed = "web_page_test_queue_slippage";

	    private const string CacheFileName = "web_page_test_queue_slippage_job_cache.dat.gz";

	    private const string MonitorParameterFormatJson = "json";

	    private const string MonitorParameterStart = "start";

	    private const string MonitorParameterEnd = "end";

	    private const string MonitorParameterIsSingleTable = "singletable";

	    private const string MonitorParameterIndex = "index";

		private const string MonitorParameterSyntheticLocationId = "n";

		private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits =
			new ConfigParameterIntegerLimits(100, 50, 1000);

		private const string ParameterMaxStats = nameof(WebPageTestQueueSlippageJob) + nameof(MaxStats);

		private const string ParameterMaxStatsDescription = "Specifies the max number of WPT slippage-notification stats to keep cached.";

        #endregion

        /// <summary>
        /// Starts from the base job's default list size, not from ParameterMaxStatsLimits, and
        /// changes only when the config callback in AddParameters runs.
        /// </summary>
        public static int MaxStats { get; private set; } = ListJob<TestQueueSlippageNotificationJobStats>.ParameterMaxListSizeLimits.DefaultInt;

		public static WebPageTestQueueSlippageJob Instance { get; private set; }

        public string MonitorName => MonitorNameFixed;
        public string MonitorDescription { get; } = $"Displays the web page test slippage " +
                                                    $"stats via the recency parameter '{MonitorParameterIndex}'." +
                                                    $"<br/>Use the parameter '{MonitorParameterSyntheticLocationId}' to limit the search to a specific synthetic-location." +
                                                    $"<br/>Use the parameter '{MonitorParameterStart}' to limit the search to a particular start date (inclusive, " +
                                                    $"fmt=YYYYMMDDHHMI)." +
                                                    $"<br/>Use the parameter '{MonitorParameterEnd}' to limit the search to a particular end date (inclusive, " +
                                                    $"fmt=YYYYMMDDHHMI)." +
                                                    $"<br/>Use the parameter '{MonitorParameterFormatJson}=1' to return the results in a JSON dictionary." +
                                                    $"<br/>Use the parameter '{MonitorParameterIsSingleTable}=1' to hide the summary table and show the results in a single table. This must be used with the '{MonitorParameterStart}' or '{MonitorParameterEnd}' parameters.";

        /// <summary>
        /// A null directory falls back to FileUtility.DirectoryCache; the current MaxStats becomes
        /// the initial list size.
        /// </summary>
        private WebPageTestQueueSlippageJob(
            String directory) :
            base(CurrentFileVersion, CacheFileName, directory ?? FileUtility.DirectoryCache, MaxStats)
        {
        }

        /// <summary>
        /// Only the first call builds and registers the instance; later calls return it and ignore
        /// their directory argument.
        /// </summary>
        public static WebPageTestQueueSlippageJob Init(string directory = null)
		{
			if (null == Instance)
			{
				Instance = new WebPageTestQueueSlippageJob(directory);
				MonitorQuerySingleton.Instance.Add(Instance);
			}
			return Instance;
		}

	    public static void AddParameters(ConfigParameterContainer parameters)
		{
			parameters.Add(
				new IntConfigParameter(
					ParameterMaxStats,
					ParameterMaxStatsDescription,
					ParameterMaxStatsLimits,
					x =>
					{
						// GetInterval trims against the static MaxStats, while MaxListSize updates
						// the running instance, so both are set to stay in step.
						MaxStats = x;
						if (Instance != null)
						{
							Instance.MaxListSize = x;
						}
					})
			);
		}

		/// <summary>
		/// The lookback is clamped to 1 through 24 hours and counted from the start of the current
		/// hour; with utcNow at 10:25 and a lookback of 3, start is 07:00 and end is 10:25. The
		/// parameters are separated by '|' and appended to urlPrefix unchanged.
		/// </summary>
		public static string GetJsonSlippageUrl(string urlPrefix, DateTime utcNow, int additionalHoursToLookback)
		{
			additionalHoursToLookback = Math.Max(1, Math.Min(24, additionalHoursToLookback));
			var start = DateTimeUtility.TruncateToHour(utcNow).AddHours(-additionalHoursToLookback);
			return $"{urlPrefix}{MonitorParameterStart}={DateTimeUtility.GetString(start, DateTimeUtility.Format.yyyyMMdd_HH_mm_ss)}|" +
			       $"{MonitorParameterEnd}={DateTimeUtility.GetString(utcNow, DateTimeUtility.Format.yyyyMMdd_HH_mm_ss)}" +
			       $"|{MonitorParameterFormatJson}=1";
		}

		internal void IncrementSlippage(
			DateTime interval,
			int syntheticLocationId,
			ScheduleSlippage slippage,
			long testId)
		{
			// GetInterval returns null for an hour older than the retained window once the list is
			// full, and such slippage is dropped.
			var stat = GetInterval(interval);
			if(null == stat)
			{
				return;
			}
			stat.AddSlippage(0,(short) syntheticLocationId, slippage, testId);
		}

		/// <summary>
		///  Gets the or creates a hourly-interval for which we'll record
		///   notification schedule criteria slippage/delay.
		/// </summary>
		public TestQueueSlippageNotificationJobStats GetInterval(DateTime interval)
		{
			TestQueueSlippageNotificationJobStats item = null;

			// Truncating to the hour makes every timestamp within the same hour share one bucket.
			interval = DateTimeUtility.TruncateToHour(interval);
			lock (_lockList)
			{
				var count = _listData.Count;
				if (count > 0)
				{
					// Index 0 holds the newest hour, so the list is kept in descending time order.
					var firstInterval = _listData[0].TimeIntervalUtc;

					// A newer hour than the head goes in front, and the trim below then drops the
					// oldest entry if the cap is exceeded.
					if (interval > firstInterval)
					{
						item = new TestQueueSlippageNotificationJobStats(interval, 0);
						_listData.Insert(0, item);
					}
					else
					{
						// With one bucket per hour and no gaps, the hour difference equals the
						// index; with a head at 12:00, an interval at 09:00 gives 3.
						var indexEstimate = (int) (firstInterval - interval).TotalHours;
						if (indexEstimate < count && (_listData[indexEstimate].TimeIntervalUtc == interval))
						{
							item = _listData[indexEstimate];
						}
						else if (interval >= _listData[count - 1].TimeIntervalUtc)
						{
							// Gaps make the estimate miss, so a linear scan either finds the hour
							// or inserts it ahead of the first older one.
							for (var i = 0; i < count; i++)
							{
								var stat = _listData[i];
								if (interval == stat.TimeIntervalUtc)
								{
									item = stat;
									break;
								}
								else if (interval > stat.TimeIntervalUtc)
								{
									item = new TestQueueSlippageNotificationJobStats(interval, 0);
									_listData.Insert(i, item);
									break;
								}
							}
						}
						else if (_listData.Count < MaxStats)
						{
							item = new TestQueueSlippageNotificationJobStats(interval, 0);
							_listData.Add(item);
						}
					}

					// Keeps the list within MaxStats by removing the oldest entries from the tail.
					if (_listData.Count > MaxStats)
					{
						_listData.RemoveRange(MaxStats, _listData.Count - MaxStats);
					}
				}
				else
				{
					// An empty list takes any hour as its first bucket.
					item = new TestQueueSlippageNotificationJobStats(interval, 0);
					_listData.Add(item);
				}

				return item;
			}
		}

		public string GetMonitorResults(IDictionary<string, string> parameters,
				IMonitorQueryResponseContext responseContext)
		{
			// The count is read once and used both to validate the index and to draw the prev and
			// next links.
			var listCount = this.Count;

			string strParam;

			var recencyIndex = 0;
			var syntheticLocationId = 0;
			var isJson = false;
			var isSingleTable = false;

			var startTime = DateTime.MinValue;
			var endTime = DateTime.MinValue;

			const MonitorFormat
		format = MonitorFormat.HTML;
			if (null != parameters)
			{
				if (parameters.TryGetValue(MonitorParameterIndex, out strParam) &&
					Int32.TryParse(strParam, out var tryParse))
				{
					// Only an index from 1 through count-1 is accepted; anything else keeps 0,
					// which is the newest bucket.
					if (0 < tryParse && tryParse < listCount)
						recencyIndex = tryParse;
				}

				if (parameters.TryGetValue(MonitorParameterSyntheticLocationId, out strParam) &&
					Int32.TryParse(strParam, out tryParse))
				{
					syntheticLocationId = tryParse;
				}

				// Start and end are read only when no index was chosen, so an index takes
				// precedence over a time range.
				if (recencyIndex == 0)
				{
					if (parameters.TryGetValue(
						MonitorParameterStart,
						out strParam))
					{
						startTime = DateTimeUtility.ConvertStringToDateTimeUtc(strParam);
					}


					if (parameters.TryGetValue(
						MonitorParameterEnd,
						out strParam))
					{
						endTime = DateTimeUtility.ConvertStringToDateTimeUtc(strParam);
					}
				}

				isJson = parameters.TryGetValue(
							 MonitorParameterFormatJson,
							 out strParam) &&
						 string.Equals(
							 strParam,
							 "1");
				isSingleTable = parameters.TryGetValue(
									MonitorParameterIsSingleTable,
									out strParam) &&
								string.Equals(strParam, "1");
			}

			TestQueueSlippageNotificationJobStats stats = null;

			List<TestQueueSlippageNotificationJobStats> statsList;
			// Range mode is chosen when either bound is given; in the filter below, start is
			// inclusive and end is exclusive.
			if (startTime != DateTime.MinValue || endTime != DateTime.MinValue)
			{
				statsList = new List<TestQueueSlippageNotificationJobStats>();

				if (endTime == DateTime.MinValue)
				{
					// A missing end defaults to the current UTC time.
					endTime = DateTime.UtcNow;
				}

				lock (_lockList)
				{
					statsList = _listData
						.Where(d => startTime <= d.TimeIntervalUtc && d.TimeIntervalUtc < endTime)
						.ToList();
				}
			}
			else
			{
				// A null list signals single-bucket mode, which the JSON branch relies on to pick
				// its output.
				statsList = null;
				if (listCount > 0)
				{
					lock (_lockList)
					{
						stats = _listData[recencyIndex];
					}
				}
			}

			JsonObject json;
			if (!isJson)
			{
				var baseMonitorName = MonitorQuerySingleton.GetMonitorAnchor(
					this);

				// The string starts as ':' alone, so a length above 1 means a parameter was
				// already added and a comma is needed; an index of 2 with location 5 gives
				// ':index=2,n=5'.
				var monitorParameter = ":";
				if (recencyIndex > 0)
				{
					monitorParameter += $"{MonitorParameterIndex}={recencyIndex}";
				}

				if (syntheticLocationId > 0)
				{
					monitorParameter +=
						$"{(monitorParameter.Length > 1 ? "," : "")}{MonitorParameterSyntheticLocationId}={syntheticLocationId}";
				}

				if (startTime != DateTime.MinValue)
				{
					monitorParameter +=
						(monitorParameter.Length > 1 ? "," : "") + $"start=" +
						DateTimeUtility.GetString(startTime, DateTimeUtility.Format.yyyyMMdd_HH_mm);
				}

				if (endTime != DateTime.MinValue)
				{
					monitorParameter +=
						(monitorParameter.Length > 1 ? "," : "") + $"{MonitorParameterEnd}=" +
						DateTimeUtility.GetString(endTime, DateTimeUtility.Format.yyyyMMdd_HH_mm);
				}

				if (isSingleTable)
				{
					monitorParameter += (monitorParameter.Length > 1 ? "," : "") + "singletable=1";
				}

				var html = new HtmlWriter();
				html.Append(MonitorQuerySingleton
					.GetMonitorResultsTitle(format, baseMonitorName + (monitorParameter.Length > 1 ? monitorParameter : "")));
				html.Table();
				html.TableKeyValueRecord(
					"Count",
					listCount);

				if (stats != null)
				{
					// The prev and next links carry only the index and location, so a time range
					// is not kept when paging.
					var prev = recencyIndex == 0 ?
						string.Empty :
						MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterIndex}={recencyIndex - 1}|{MonitorParameterSyntheticLocationId}={syntheticLocationId}", "prev");

					// No next link is drawn at the oldest bucket.
					var next = recencyIndex >= listCount - 1 ?
						string.Empty :
						MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterIndex}={recencyIndex + 1}|{MonitorParameterSyntheticLocationId}={syntheticLocationId}", "next");

					html.TableKeyValueRecord("Index", $"{recencyIndex} {prev} {next}");
					html.TableEnd();


					html.Hr();
					html.Append(stats.GetMonitorHeader(format));

					html.Append(
						stats.GetMonitorContent(
							format,
							false,
							true,
							syntheticLocationId == 0 ? ((short?) null) : (short) syntheticLocationId,
							0,
							out _));

					html.Append(stats.GetMonitorFooter(format));
				}
				else if (statsList?.Count > 0)
				{
					html.TableEnd();

					var alreadyFoundHeader = false;
					string footerTable = null;
					foreach (var stat in statsList)
					{
						if (!isSingleTable)
						{
							html.Hr();
							html.Append(stat.GetMonitorHeader(format));
						}
						else if (!alreadyFoundHeader)
						{
							var statVal = stat.DictionaryItems.Values.FirstOrDefault();
							if (statVal != null)
							{
								alreadyFoundHeader = true;
								html.Hr();
								html.Append(statVal.GetMonitorHeader(format, false, isSingleTable));
								footerTable = statVal.GetMonitorFooter(format);
							}
						}

						html.Append(
							stat.GetMonitorContent(
								format,
								false,
								false,
								syntheticLocationId == 0 ? ((short?) null) : (short) syntheticLocationId,
								0,
								out _,
								true,
								isSingleTable));

						if (isSingleTable == false)
						{
							html.Append(stat.GetMonitorFooter(format));
						}
					}

					if (footerTable != null)
					{
						html.Append(footerTable);
					}
				}
				else
				{
					html.TableEnd();
				}

				html.BodyEndHtmlEnd();

				return html.ToString();
			}

			// JSON output is one bucket, the range list (which may be empty), or JsonObject.Null
			// when there is no data in single-bucket mode.
			if (stats != null)
			{
				stats.Write(out json);
			}
			else if (statsList != null)
			{
				json = JsonObject.ConvertListToJsonObject(statsList);
			}
			else
			{
				json = JsonObject.Null;
			}

			responseContext.SetContentType("application/json", "utf-8");
			return json.ToString();
		}
	}
}
