/*
 * Keeps the latest diagnostics of each WPT machine in a dictionary keyed by machine name,
 * persisted to an uncompressed file, and shows it to the monitoring system. Init creates the
 * single instance and registers it as a monitor query; a second call throws. Each DoWork run
 * removes entries whose last check-in is older than the configured number of days, under the
 * dictionary lock, before running the base job work. Monitor output is a pivoted HTML table by
 * default, or JSON when the json parameter is given with a value other than "0".
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	/// <summary>
	/// Synchronized; Saves diagnostics;
	/// </summary>
	public class WebPageTestMachineDiagnosticsJob : DictionaryJob<string, WebPageTestMachineDiagnostics>, IMonitorQuery {

		private const string DiagnosticsFileName = "web_page_test_diagnostics.dat";

		public static WebPageTestMachineDiagnosticsJob Instance { get; private set; }

		#region Configuration

		private static readonly ConfigParameterIntegerLimits ParameterCleanupAgeDayLimits = new ConfigParameterIntegerLimits(7, 1, 30);
		/// <summary>
		/// MaxDays starts at the limits' default and is replaced by the callback registered in
		/// AddParameters when the setting is configured.
		/// </summary>
		private static int MaxDays = (int)ParameterCleanupAgeDayLimits.Default;
		private const string ParameterCleanupAgeDay = "WebPageTestMachineDiagnosticsJobCleanupDay";
		private const string ParameterCleanupAgeDayDescription = "Specifies how many days to store WPT diagnostics before deleting them.";

		#endregion

		#region Monitor

		public string MonitorName => "web-page-test-diagnostics";

		public string MonitorDescription => "Displays the latest machine diagnostics information for WPT nodes.";

		private const string MonitorParameterJsonFormat = "json";
		#endregion

		public static void AddParameters(ConfigParameterContainer parameters) {
			parameters.Add(new IntConfigParameter(ParameterCleanupAgeDay, ParameterCleanupAgeDayDescription, ParameterCleanupAgeDayLimits, x => MaxDays = x));
		}

		private static object _lockObject = new object();
		/// <summary>
		/// The lock makes the null check and the creation one step, so concurrent callers cannot
		/// both create an instance.
		/// </summary>
		public static WebPageTestMachineDiagnosticsJob Init() {
			lock(_lockObject) {
				if(Instance == null) {
					Instance = new WebPageTestMachineDiagnosticsJob();
					MonitorQuerySingleton.Instance.Add(Instance);
				} else {
					throw new SingletonAlreadyInitializedException("Job");
				}
				return Instance;
			}
		}

		public WebPageTestMachineDiagnosticsJob() : base(DiagnosticsFileName) {
			IsCompressed = false;
		}

		/// <summary>
		/// Delete any entry with no last check in for MaxDays
		/// </summary>
		public override bool DoWork() {
			LoggerTimer timer = new LoggerTimer(Log, MonitorName);
			timer.Start();
			DateTime utcNow = DateTime.UtcNow;
			List<string> deleteList = new List<string>();
			// With MaxDays 7, an entry last seen 8 days ago is before this cutoff and is removed,
			// while one seen 6 days ago stays.
			DateTime oldestNotDeleteUtcDate = utcNow.AddDays(-MaxDays);
			lock (_lockDictionary) {
				// Keys are gathered first and removed in a second pass so the collection is not
				// modified while it is being enumerated.
				foreach (WebPageTestMachineDiagnostics entry in _dictionaryData.Values) {
					if (entry.LastCheckIn < oldestNotDeleteUtcDate) {
						deleteList.Add((string)entry.Key);
					}
				}
				int deleteListSize = deleteList.Count;
				// The timer's counter records how many entries were removed in this run.
				timer.Counter += deleteListSize;
				for (int index = 0; index < deleteListSize; index++) {
					Remove(deleteList[index]);
				}
			}
			// The base work runs after the lock is released, once the stale entries are gone.
			bool retVal = base.DoWork();
			timer.Stop();
			return retVal;
		}

		#region Monitoring
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
			HtmlWriter monitorResults = new HtmlWriter();
			MonitorFormat output = MonitorFormat.HtmlTable;
			string jsonFormat = null;
			// Any value other than "0", including an empty one, selects JSON.
			if (parameters != null && parameters.TryGetValue(MonitorParameterJsonFormat, out jsonFormat) && !jsonFormat.Equals("0")) {
				output = MonitorFormat.Json;
			}
			if (output == MonitorFormat.Json) {
				// The lock is held while formatting so entries cannot be added or removed during
				// output.
				lock (_lockDictionary) {
					monitorResults.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(output, _dictionaryData.Values));
				}
			} else {
				monitorResults.Append(MonitorQuerySingleton.GetMonitorResultsTitle(output, MonitorName));
				lock (_lockDictionary) {
					// The HTML path writes the title, a rule and the pivoted table, then closes
					// the body and document.
					monitorResults.Hr().Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(output, _dictionaryData));
				}
				monitorResults.BodyEndHtmlEnd();
			}

			return monitorResults.ToString();
		}

		#endregion
	}
}
