using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
	/// <summary>
	/// This implements a singleton instance monitor query for displaying system-monitor details.
	/// </summary>
	public class SystemMonitorSingleton : IMonitorQuery
	{
		/// <summary>
		/// Only one instance may exist. Init registers it with MonitorQuerySingleton so it is
		/// answered under "system-monitor".
		/// </summary>
		public const string ClassName = "SystemMonitorSingleton";
		public const string MonitorNameStatic = "system-monitor";
		private static object _lockMonitor = new object();
		private static SystemMonitorSingleton _instance = null;
		private IDictionary<string, bool> _dictionaryTimeIntervalKeys = null;

		#region Properties

		/// <summary>
		/// Gets the instance of the singleton.
		/// </summary>
		public static SystemMonitorSingleton Instance
		{
			get { return _instance; }
		}

		#region IMonitorQuery Properties

		/// <summary>
		/// Gets or sets the event handler delegate.
		/// </summary>
		public event EventHandler<SystemMonitorSingletonEventArgs> OnMonitorResults;

		/// <summary>
		/// Gets or sets the dictionary of time-interval query keys to also be displayed (or not).<br/>
		///	The key is the type of time-interval counter query in the job; example: MonitorJob# metric-xxx,
		///	where xxx represents a 3rd party application.<br/>
		///	Only specify the xxx portion of the key.<br/>
		///	The value is true to specify to display, or false to omit.<br/>
		///	There must be one time-interval key specified within this dictionary, otherwise nothing will be returned.
		/// </summary>
		public IDictionary<string, bool> DictionaryTimeIntervalKeys
		{
			// The getter always sets "logger-singleton" to true, even when Init was given null.
			// The key is set in a copy, so the dictionary the caller supplied stays as it was.
			get
			{
				IDictionary<string, bool> d = null;
				lock (_lockMonitor)
				{
					if (_dictionaryTimeIntervalKeys == null)
						_dictionaryTimeIntervalKeys = new Dictionary<string, bool>();
					d = new Dictionary<string, bool>(_dictionaryTimeIntervalKeys);
					d["logger-singleton"] = true;
				}
				return (d);
			}
			set
			{
				lock (_lockMonitor)
				{
					_dictionaryTimeIntervalKeys = value;
				}
			}
		}

		public string MonitorName
		{
			get { return (MonitorNameStatic); }
		}

		public string MonitorDescription
		{
			get
			{
				return ("Displays the current system-monitor details for the following items (and is customizable to give more):\r\nprocess-version, config-settings, cpu-usage, memory-usage, disk-usage, and network-usage.");
			}
		}

		#endregion

		#endregion

		#region Member Functions

		protected SystemMonitorSingleton(IDictionary<string, bool> dictionaryTimeIntervalKeys)
		{
			_dictionaryTimeIntervalKeys = dictionaryTimeIntervalKeys;
		}

		/// <summary>
		/// This method will initialize the singleton instance with the given parameters.
		/// </summary>
		/// <returns></returns>
		public static SystemMonitorSingleton Init()
		{
			return Init(null);
		}

		/// <summary>
		/// This method will initialize the singleton instance with the given parameters.
		/// </summary>
		/// <param name="dictionaryTimeIntervalKeys">The dictionary of time-inteval keys to query.</param>
		/// <returns></returns>
		public static SystemMonitorSingleton Init(IDictionary<string, bool> dictionaryTimeIntervalKeys)
		{
			// The check and creation share the lock so concurrent calls create one instance. Any
			// later call throws rather than returning the existing instance.
			lock (_lockMonitor)
			{
				if (_instance == null)
				{
					_instance = new SystemMonitorSingleton(dictionaryTimeIntervalKeys);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			return (_instance);
		}

		#endregion

		#region IMonitorQuery Member Functions

		public const string JsonKeyConfig = "config";
		public const string JsonKeyStatus = "status";
		public const string JsonKeyTimeInterval = "time_interval";
		public const string JsonKeyVersion = "version";

		/// <summary>
		/// Always writes "version". "status", "config" and "time_interval" appear only when their
		/// source exists, so a process with no MonitorJob yields just the version and whatever else
		/// is available.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			IDictionary<string, JsonObject> r = new Dictionary<string, JsonObject>();
			JsonObject w = new JsonObject(r);
			r[JsonKeyVersion] = new JsonObject(ProcessUtility.ApplicationVersion);
			JsonObject d;
			MonitorJob mj = MonitorJob.Instance;
			if (mj != null)
			{
				MonitorData md = mj.MostRecentMonitorData;
				if (md != null)
				{
					md.Write(out d);
					r[JsonKeyStatus] = d;
				}
			}
			ConfigParameterContainer parameterContainer = ConfigParameterContainerSingleton.Parameters;
			if (parameterContainer != null)
			{
				parameterContainer.Write(out d);
				r[JsonKeyConfig] = d;
			}
			var dictionaryTimeIntervalKeys = DictionaryTimeIntervalKeys;
			if (dictionaryTimeIntervalKeys != null)
			{
				TimeIntervalMetricJob timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
				if (timeIntervalMetricJob != null)
				{
					// Only the most recent hourly data is used, filtered by the time-interval
					// keys.
					TimeIntervalMetricJob tm_ = timeIntervalMetricJob.GetMostRecentHourlyData(dictionaryTimeIntervalKeys);
					if (tm_ != null)
					{
						tm_.Write(out d);
						r[JsonKeyTimeInterval] = d;
					}
				}
			}
			// Handlers receive the result dictionary after every section has been gathered and
			// before the response is serialized.
			this.OnMonitorResults?.Invoke(this, new SystemMonitorSingletonEventArgs(r));
			responseContext.SetContentType("application/json", "utf-8");
			return w.ToString();
		}

		#endregion
	}
}
