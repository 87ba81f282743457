using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// A dictionary to keep track of the last runtimes for endpoint bandwidth runs.
	/// </summary>
	public class GlimpseEndpointBandwidthRunsDictionaryJob : DictionaryJob<(Int32 sonarGroupId, Int64 deviceId), GlimpseEndpointBandwidthRunData>, IMonitorQuery
	{
		/// <summary>The friendly name of this class.</summary>
		public const string ClassName = "GlimpseEndpointBandwidthRunsDictionaryJob";

		private const string CacheFileName = "endpoint_bandwidth_runs.dat.gz";

		/// <summary>The cache file version</summary>
		private const Byte CurrentCacheFileVersion = 1;

		private const string MonitorParameterSonarGroupId = "sg";

		private const string ParameterMaxTestsPerDay = "MaxEndpointBandwidthTestsPerDay";
		private const string ParameterMaxTestsPerDayDescription =
			"This specifies the maximum number of Endpoint Bandwidth test runs per day per device.";
		private static readonly List<MonitorParameter> ListMonitorParameters =
			new List<MonitorParameter>(1)
			{
				new MonitorParameter(
					MonitorParameterSonarGroupId, "Sonar-Group-ID", MonitorParameter.DataType.Auto,
					null, 0, true)
			};
		private static readonly ConfigParameterIntegerLimits ParameterMaxTestsPerDayLimits =
			new ConfigParameterIntegerLimits(
				defaultValue : 4, minValue : 1, maxValue : 10);

		private const string ParameterRequestTimeoutSecs = "EndpointBandwidthRunsDictionaryRequestTimeoutSecs";
		private const string ParameterRequestTimeoutSecsDescription =
			"This specifies the time in seconds between when a bandwidth test is " +
			"scheduled on an Endpoint Agent (request) and when the Endpoint Agent " +
			"finally responds. If the Endpoint Agent does not respond in time, " +
			"another bandwidth test run will be allowed.";
		private static readonly ConfigParameterIntegerLimits ParameterRequestTimeoutSecsLimits =
			new ConfigParameterIntegerLimits(
				defaultValue : 600, minValue : 60, maxValue : 3600);

		/// <summary>
		/// The job runs hourly, so an entry that can be scheduled again may stay for up to an hour
		/// before cleanup removes it.
		/// </summary>
		private const int RunFreqSec = 3600;

		private static readonly String MonitorDescriptionStatic =
				"Displays the last runtimes of endpoint bandwidth tests.\r\n" +
				$"To view runtimes per a specific sonar-group, use the \'{MonitorParameterSonarGroupId}\' parameter.";

		private static Object _lockObject = new Object();

		/// <summary>The one and only instance of this class.</summary>
		public static GlimpseEndpointBandwidthRunsDictionaryJob Instance { get; private set; }

		/// <summary>Get the time in seconds to wait for a response to a bandwidth test request.</summary>
		public static int RequestTimeoutSecs { get; private set; }
			= ParameterRequestTimeoutSecsLimits.DefaultInt;
		/// <summary>Get the time that has to pass between bandwidth runs (1 day/max-per-day).</summary>
		public static TimeSpan TimeBetweenBandwidthRuns { get; private set; }
			= new TimeSpan((long)TimeSpan.TicksPerDay / ParameterMaxTestsPerDayLimits.DefaultInt);

		/// <summary>
		/// Get a string explaining what this monitor does.
		/// This may contain HTML markup.
		/// </summary>
		public string MonitorDescription => MonitorDescriptionStatic;

		/// <summary>
		/// Get the friendly name of the monitor.
		/// </summary>
		public string MonitorName => "glimpse-endpoint-bandwidth-runs";

		private GlimpseEndpointBandwidthRunsDictionaryJob() : base(
			CurrentCacheFileVersion,
			CacheFileName,
			FileUtility.DirectoryCache,
			true)
		{
			// The cache file is stored gzip-compressed, which matches the .gz name of
			// CacheFileName.
			IsCompressed = true;
			RunFrequencySec = RunFreqSec;
		}
		/// <summary>
		/// Some thing you have to call to initialize this class.
		/// This function only needs to be called once.
		/// </summary>
		public static GlimpseEndpointBandwidthRunsDictionaryJob Init()
		{
			// Init may be called only once; a second call throws
			// SingletonAlreadyInitializedException instead of returning the existing instance.
			lock (_lockObject)
			{
				if (Instance == null)
				{
					Instance = new GlimpseEndpointBandwidthRunsDictionaryJob();
					// Registering with the monitor singleton is what makes the status page
					// reachable under MonitorName.
					MivoRia.Common.Core.Monitor.MonitorQuerySingleton.Instance.Add(Instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			return Instance;
		}
		/// <summary>
		/// Add the parameters from this class.
		/// </summary>
		public static void AddParameters(
			ConfigParameterContainer parameters)
		{
			parameters.Add(new IntConfigParameter(
				ParameterMaxTestsPerDay,
				ParameterMaxTestsPerDayDescription,
				ParameterMaxTestsPerDayLimits,
				x => TimeBetweenBandwidthRuns =
				new TimeSpan((long)TimeSpan.TicksPerDay / x)));

			parameters.Add(new IntConfigParameter(
				ParameterRequestTimeoutSecs,
				ParameterRequestTimeoutSecsDescription,
				ParameterRequestTimeoutSecsLimits,
				x => RequestTimeoutSecs = x));
		}
		/// <summary>
		/// The main code that is run.
		/// </summary>
		/// <returns>True for success.</returns>
		public override bool DoWork()
		{
			// Cleanup runs after base.DoWork on the first iteration so the entries loaded from the
			// cache are pruned too; on later iterations it runs first, so work done by the base
			// pass starts from the already-pruned dictionary.
			Boolean fIsFirstIteration = IsFirstIteration;
			if (!fIsFirstIteration)
			{
				CleanupOldLastBandwidthRuns();
			}

			var fReturn = base.DoWork();

			if (fIsFirstIteration)
			{
				CleanupOldLastBandwidthRuns();
			}

			return fReturn;
		}
		/// <summary>
		/// Get the monitor results.
		/// From IMonitorQuery
		/// </summary>
		public string GetMonitorResults(
			IDictionary<string, string> parameters,
			IMonitorQueryResponseContext responseContext)
		{
			var htmlWriter = new HtmlWriter();

			var monitorFormat = MonitorFormat.Normal;

			var sonarGroupId = 0;
			var sonarGroupIdString = String.Empty;
			if (parameters != null)
			{
				if(parameters.TryGetValue(MonitorParameterSonarGroupId, out sonarGroupIdString))
				{
					// A missing or non-numeric value leaves sonarGroupId at 0, which shows the
					// per-group summary instead of one group's records.
					int.TryParse(sonarGroupIdString, out sonarGroupId);
				}
			}

			htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(
				monitorFormat,
				string.Format(CultureInfo.InvariantCulture, "{0}{1}",
					MonitorQuerySingleton.GetMonitorAnchor(this),
					(0 < sonarGroupId ? $":sonar-group-id={sonarGroupId}" : String.Empty))));

			var count = Count;
			htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat))
				.TableKeyValueRecord("Total-Count", count)
				.TableEnd()
				.Hr()
				.Append(MonitorParameter.CreateScriptForSearchOnClick(
					this,
					true))
				.Append(MonitorParameter.CreateTableRecordForSearchOnClick(
					ListMonitorParameters,
					null,
					true))
				.Hr();

			// A positive group id lists that group's records; otherwise, when there is data, a
			// count per group is shown with links that fill in the parameter.
			if (0 < sonarGroupId)
			{
				var listBandwidthRunData = default(List<GlimpseEndpointBandwidthRunData>);
				lock (_lockDictionary)
				{
					// The records are copied into a list under the lock, so the HTML is built
					// outside the lock without holding up scheduling calls.
					listBandwidthRunData = _dictionaryData.Values.Where(
						data => data.SonarGroupId == sonarGroupId)
					.ToList();
				}

				htmlWriter
					.Table()
					.TableKeyValueHeader()
					.TableKeyValueRecord(
						"Sonar-Group",
						MonitorQuerySingleton.GetMonitorAnchor(
							FeederGlimpseSonarGroupJob.Instance,
							id: sonarGroupId))
					.TableKeyValueRecord(
						"Records",
						MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(monitorFormat,
							listBandwidthRunData))
					.TableEnd();
			}
			else if(0 < count)
			{ //If the sonar group is given, don't waste time creating this map
				var dictionaryBySonarGroupIdCount = new Dictionary<Int32, Int32>();
				// The lock is held only while counting; the table is written from the local map
				// after release.
				lock (_lockDictionary)
				{
					foreach (var tuple in _dictionaryData.Keys)
					{
						dictionaryBySonarGroupIdCount.TryGetValue(tuple.sonarGroupId, out var sonarGroupIdCount);
						++sonarGroupIdCount;
						dictionaryBySonarGroupIdCount[tuple.sonarGroupId] = sonarGroupIdCount;
					}
				}

				htmlWriter.Table().Tr().Th("Sonar-Group-ID").Th("Count").TrEnd();
				foreach (KeyValuePair<Int32, Int32> pair in dictionaryBySonarGroupIdCount)
				{
					htmlWriter.Tr()
						.Td(MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterSonarGroupId}={pair.Key}", pair.Key))
						.Td(pair.Value).TrEnd();
				}
				htmlWriter.TableEnd();
			}

			htmlWriter.BodyEndHtmlEnd();

			return htmlWriter.ToString();
		}
		/// <summary>
		/// Check if another device can be scheduled for a bandwidth test for this device in this gateway.
		/// </summary>
		public bool CanRequestBandwidthTestRun(
			int sonarGroupId,
			Int64 deviceId,
			DateTime utcNow)
		{
			lock (_lockDictionary)
			{
				// A device with no record may always be scheduled. This only checks and reserves
				// nothing; RequestForBandwidthTestRun repeats the check under the same lock before
				// it records a request.
				return (!_dictionaryData.TryGetValue(
					(sonarGroupId, deviceId),
					out var data) ||
					data.CanScheduleAgain(utcNow));
			}
		}
		/// <summary>
		/// Indicate the when a bandwidth test will be scheduled on a device in a gateway.
		/// </summary>
		/// <returns>True if the test can be scheduled.</returns>
		public bool RequestForBandwidthTestRun(
			int sonarGroupId,
			Int64 deviceId,
			DateTime utcNow)
		{
			var tuple = (sonarGroupId, deviceId);
			lock (_lockDictionary)
			{
				if (!_dictionaryData.TryGetValue(tuple, out var data))
				{
					data = new GlimpseEndpointBandwidthRunData(
						sonarGroupId,
						deviceId);
					_dictionaryData[tuple] = data;
				}
				else if(!data.CanScheduleAgain(utcNow))
				{
					// The check and the update share one lock, so two callers cannot both get true
					// for the same device inside one interval.
					return false;
				}
				data.LastRequestTimestamp = utcNow;
				// Clearing the response means CanScheduleAgain judges this device by the new
				// request until an agent answers; a reply to an older request cannot count for
				// this one.
				data.LastResponseTimestamp = DateTime.MinValue; //invalidate the response
				return true;
			}
		}
		/// <summary>
		/// Indicate the when the bandwidth test was completed.
		/// </summary>
		public void ResponseToBandwidthTestRun(
			int sonarGroupId,
			Int64 deviceId,
			DateTime utcNow)
		{
			var tuple = (sonarGroupId, deviceId);
			lock (_lockDictionary)
			{
				// A response can arrive for a device with no request on record here, such as after
				// a restart or on another server, so a fresh entry is created to hold it.
				if (!_dictionaryData.TryGetValue(tuple, out var data))
				{
					data = new GlimpseEndpointBandwidthRunData(
						sonarGroupId,
						deviceId);
					_dictionaryData[tuple] = data;
				}
				// Responses only move the timestamp forward, so a late or duplicate response with
				// an older time leaves the newer value in place.
				if (data.LastResponseTimestamp < utcNow)
				{
					data.LastResponseTimestamp = utcNow;
				}
			}
		}
		/// <summary>
		/// Merge data from a remote server's dictionary with this dictionary.
		/// </summary>
		public void MergeBandwidthRunData(
			GlimpseEndpointBandwidthRunData bandwidthRunData)
		{
			var tuple = (bandwidthRunData.SonarGroupId, bandwidthRunData.DeviceId);
			lock (_lockDictionary)
			{
				// A record unknown here is stored as the very object passed in, so the caller must
				// not reuse it afterwards; known records are combined through Merge.
				if (!_dictionaryData.TryGetValue(tuple, out var data))
				{
					_dictionaryData[tuple] = bandwidthRunData;
				}
				else
				{
					data.Merge(bandwidthRunData);
				}
			}
		}
		private void CleanupOldLastBandwidthRuns()
		{
			var timer = new LoggerTimer(Log);

			var utcNow = timer.UtcStartTime;
			var countRemoved = 0;
			lock (_lockDictionary)
			{
				var countInDictionary = Count;
				if (countInDictionary == 0)
				{
					return;
				}

				// Keys are collected first and removed after the loop because a Dictionary cannot
				// be changed while it is being enumerated. The list is built only when needed, and
				// SafeCount gives zero when it was never made.
				List<(int, Int64)> listKeysToRemove = null;
				foreach (var pair in _dictionaryData)
				{
					var bandwidthRunData = pair.Value;
					// An entry that would allow another run holds nothing that limits scheduling,
					// so it is dropped; a missing entry also allows a run, so removing it changes
					// no answer.
					if (bandwidthRunData.CanScheduleAgain(utcNow))
					{
						if (listKeysToRemove == null)
						{
							listKeysToRemove = new List<(int, Int64)>();
						}
						listKeysToRemove.Add(pair.Key);
					}
				}

				countRemoved = listKeysToRemove.SafeCount();
				if (0 < countRemoved)
				{
					for (var i = 0; i < countRemoved; ++i)
					{
						_dictionaryData.Remove(listKeysToRemove[i]);
					}
				}
			}

			// The timer is logged only when something was removed, so quiet hours leave no log
			// line.
			if (0 < countRemoved)
			{
				timer.Suffix = $"removals={countRemoved}";
				timer.Stop();
			}
		}
	}
}
