/*
 * Answers the "system-monitor" query with one JSON object. It holds the application version, the
 * latest MonitorJob data, the config parameters and the most recent hourly time-interval metrics.
 * Init must run once: it creates the single instance under a static lock and registers it with
 * MonitorQuerySingleton. That same lock guards the time-interval key dictionary, which
 * GetMonitorResults reads through its property. OnMonitorResults handlers receive the gathered
 * root dictionary before it is serialized.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Common.Server.Monitor
{
	public class SystemMonitorSingleton : IMonitorQuery
	{
		public const string ClassName = "SystemMonitorSingleton";
		public const string MonitorNameStatic = "system-monitor";
		public const string JsonKeyConfig = "config";
		public const string JsonKeyStatus = "status";
		public const string JsonKeyTimeInterval = "time_interval";
		public const string JsonKeyVersion = "version";

		#region Static public methods

		public static SystemMonitorSingleton Init()
		{
			return Init(null);
		}

		public static SystemMonitorSingleton Init(IDictionary<string, bool> dictionaryTimeIntervalKeys)
		{
			// The null check, the creation and the registration all happen inside one lock, so
			// concurrent first calls create and register exactly one instance.
			lock (_lockMonitor)
			{
				if (_instance == null)
				{
					_instance = new SystemMonitorSingleton(dictionaryTimeIntervalKeys);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					// A repeat call throws instead of handing back the existing instance, so
					// callers must call Init only once and use Instance afterwards.
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

        #endregion
		#region Properties

		public IDictionary<string, bool> DictionaryTimeIntervalKeys
		{
			get
			{
				IDictionary<string, bool> dictionary = null;

				lock (_lockMonitor)
				{
					// A null from Init or the setter becomes an empty dictionary here, so the copy
					// below never starts from null.
					if (_dictionaryTimeIntervalKeys == null)
						_dictionaryTimeIntervalKeys = new Dictionary<string, bool>();

					// The key is added to a copy, so the stored dictionary and any dictionary a
					// caller passed in keep their contents. The result is never null and always
					// holds "logger-singleton" set to true.
					dictionary = new Dictionary<string, bool>(_dictionaryTimeIntervalKeys);
                    dictionary["logger-singleton"] = true;
				}

				return dictionary;
			}
			set
			{
				lock (_lockMonitor)
				{
					_dictionaryTimeIntervalKeys = value;
				}
			}
		}

		public static SystemMonitorSingleton Instance
		{
			get { return _instance; }
		}

		#endregion
		#region Events.


		public event EventHandler<SystemMonitorSingletonEventArgs> OnMonitorResults;

		#endregion

		#region IMonitorQuery methods

		public string MonitorName
		{
			get { return MonitorNameStatic; }
		}

		public string MonitorDescription
		{
			get { return "Displays the current system-monitor details for the following items (and is customizable to give more):\r\nprocess-version, config-settings, cpu-usage, memory-usage, disk-usage, and network-usage."; }
		}

		/// <summary>
		/// The dictionary is stored as given and may be null.
		/// </summary>
		protected SystemMonitorSingleton(IDictionary<string, bool> dictionaryTimeIntervalKeys)
		{
			_dictionaryTimeIntervalKeys = dictionaryTimeIntervalKeys;
		}

		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			var dictionaryRoot = new Dictionary<string, JsonObject>();
			var jsonObjectRoot = new JsonObject(dictionaryRoot);

			// "version" is always written. "status", "config" and "time_interval" are added only
			// when their source exists.
			dictionaryRoot[JsonKeyVersion] = new JsonObject(ProcessUtility.ApplicationVersion);

			JsonObject jsonObjectReadWrite = null;

			var jobData = MonitorJob.Instance;
			if (jobData != null)
			{
				var monitorData = jobData.MostRecentMonitorData;
				if (monitorData != null)
				{
					monitorData.Write(out jsonObjectReadWrite);
					dictionaryRoot[JsonKeyStatus] = jsonObjectReadWrite;
				}
			}

			var parameterContainer = ConfigParameterContainerSingleton.Parameters;
			if (parameterContainer != null)
			{
				parameterContainer.Write(out jsonObjectReadWrite);
				dictionaryRoot[JsonKeyConfig] = jsonObjectReadWrite;
			}

			var dictionaryTimeIntervalKeys = DictionaryTimeIntervalKeys;
			// The getter never returns null, so this branch is taken whenever a
			// TimeIntervalMetricJob instance exists.
			if (dictionaryTimeIntervalKeys != null)
			{
				var job = TimeIntervalMetricJob.Instance;

				if (job != null)
				{
					// Only the most recent hourly data is used, filtered by the keys.
					var data = job.GetMostRecentHourlyData(dictionaryTimeIntervalKeys);
					if (data != null)
					{
						data.Write(out jsonObjectReadWrite);
						dictionaryRoot[JsonKeyTimeInterval] = jsonObjectReadWrite;
					}
				}
			}

            // Handlers run after every section has been gathered and before the root object is
            // turned into a string.
            OnMonitorResults?.Invoke(this, new SystemMonitorSingletonEventArgs(dictionaryRoot));

			responseContext.SetContentType("application/json", "utf-8");

			return jsonObjectRoot.ToString();
		}


		#endregion
		#region Private members

		private static SystemMonitorSingleton _instance;
		private IDictionary<string, bool> _dictionaryTimeIntervalKeys;
		private static object _lockMonitor = new object();

		#endregion
	}
}
